// Part of the web API stand-in: stock in/out and stock levels.
namespace Stubs.Api.Endpoints;

public static class StockEndpoints
{
    public static void Map(RouteGroupBuilder evtano)
    {
    }
}
