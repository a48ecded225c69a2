// Part of the web API stand-in: piece work.
namespace Stubs.Api.Endpoints;

public static class PieceEndpoints
{
    public static void Map(RouteGroupBuilder evtano)
    {
    }
}
