// Part of the web API stand-in: categories and groups.
namespace Stubs.Api.Endpoints;

public static class CategoryEndpoints
{
    public static void Map(RouteGroupBuilder evtano)
    {
    }
}
