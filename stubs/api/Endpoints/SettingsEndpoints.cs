// Part of the web API stand-in: the workshop settings row.
using BELVIRIA.Shared.Models.DB;
using Microsoft.EntityFrameworkCore;

namespace Stubs.Api.Endpoints;

public static class SettingsEndpoints
{
    public static void Map(RouteGroupBuilder evtano)
    {
        evtano.MapGet("settings/{id:int}", async (int id, StubDb db) =>
            await db.Settings.AsNoTracking().FirstOrDefaultAsync(s => s.Id == id) ?? new Settings { Id = id });
        evtano.MapPut("settings/{id:int}", async (int id, Settings model, StubDb db, HttpContext http) =>
        {
            model.Id = id;
            model.Oprator = http.User.Operator();
            model.Timestamp = DateTime.Now;
            if (await db.Settings.AnyAsync(s => s.Id == id))
                db.Settings.Update(model);
            else
                db.Settings.Add(model);
            return await Replies.SaveAsync(db);
        });
    }
}
