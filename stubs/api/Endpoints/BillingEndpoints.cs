// Part of the web API stand-in: goods, team membership and payment. Payment always refuses.
using BELVIRIA.Shared.Models.Statics;
using Microsoft.EntityFrameworkCore;

namespace Stubs.Api.Endpoints;

public static class BillingEndpoints
{
    public static void Map(RouteGroupBuilder api)
    {
        api.MapGet("goods/{id:int}", async (int id, StubWxUserDb db) =>
            await db.Goods.AsNoTracking().FirstOrDefaultAsync(g => g.Id == id) is { } goods ? Results.Ok(goods) : Results.Ok());
        api.MapGet("groupmember", async (int goodsId, StubWxUserDb db, HttpContext http) =>
        {
            var userId = http.User.UserId();
            var member = await db.GroupMembers.AsNoTracking().Include(m => m.Order).Include(m => m.Role)
                .FirstOrDefaultAsync(m => m.WxUserId == userId && m.GoodsId == goodsId);
            return member is null ? Results.Ok() : Results.Ok(member);
        }).RequireAuthorization();
        api.MapPut("ProcessPaymentOrder", () => Replies.Refuse(MySettings.FailedString)).RequireAuthorization();
    }
}
