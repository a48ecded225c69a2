// Part of the web API stand-in: products, and the object storage that holds their images.
namespace Stubs.Api.Endpoints;

public static class ProductEndpoints
{
    public static void Map(RouteGroupBuilder evtano, RouteGroupBuilder api)
    {
    }
}
