// Part of the web API stand-in: staff.
namespace Stubs.Api.Endpoints;

public static class StaffEndpoints
{
    public static void Map(RouteGroupBuilder evtano)
    {
    }
}
