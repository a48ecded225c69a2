// Part of the web API stand-in: daily and monthly wages.
namespace Stubs.Api.Endpoints;

public static class SalaryEndpoints
{
    public static void Map(RouteGroupBuilder evtano)
    {
    }
}
