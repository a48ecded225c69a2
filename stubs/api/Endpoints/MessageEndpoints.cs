// Part of the web API stand-in: the signed-in user's messages.
namespace Stubs.Api.Endpoints;

public static class MessageEndpoints
{
    public static void Map(RouteGroupBuilder api)
    {
    }
}
