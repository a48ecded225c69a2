// Part of the web API stand-in: the signed-in user's messages.
using BELVIRIA.Shared.Models.Statics;
using Microsoft.EntityFrameworkCore;

namespace Stubs.Api.Endpoints;

public static class MessageEndpoints
{
    public static void Map(RouteGroupBuilder api)
    {
        // The caller's unread messages, newest first.
        api.MapGet("Messages", async (StubWxUserDb db, HttpContext http) =>
        {
            var userId = http.User.UserId();
            var messages = await db.Messages.AsNoTracking().Where(m => !m.IsRead && m.WxUserId == userId).ToListAsync();
            return messages.OrderByDescending(m => m.Timestamp).ToList();
        }).RequireAuthorization();

        // Closing a message marks it read, so it is not listed again; only the caller's own.
        api.MapDelete("Messages/{id:int}", async (int id, StubWxUserDb db, HttpContext http) =>
        {
            var userId = http.User.UserId();
            var message = await db.Messages.FirstOrDefaultAsync(m => m.Id == id && m.WxUserId == userId && !m.IsRead);
            if (message is null)
                return Replies.Refuse(MySettings.NodataString);
            message.IsRead = true;
            return await Replies.SaveAsync(db);
        }).RequireAuthorization();
    }
}
