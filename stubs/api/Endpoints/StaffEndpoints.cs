// Part of the web API stand-in: staff.
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Statics;
using Microsoft.EntityFrameworkCore;

namespace Stubs.Api.Endpoints;

public static class StaffEndpoints
{
    /// <summary>The text of Staff.GroupId's range rule: every worker is in a group.</summary>
    const string NoGroup = "分组不能为空";

    public static void Map(RouteGroupBuilder evtano)
    {
        evtano.MapGet("staff", async (StubDb db) =>
            await db.Staffs.AsNoTracking().Include(s => s.Group).ToListAsync());
        evtano.MapGet("staff/{id:int}", async (int id, StubDb db) =>
            await db.Staffs.AsNoTracking().Include(s => s.Group).FirstOrDefaultAsync(s => s.Id == id) is { } staff
                ? Results.Ok(staff) : Results.NotFound());
        evtano.MapPost("staff/create", async (Staff model, StubDb db, HttpContext http) =>
        {
            // The Group object sent along is ignored; the group is the one GroupId names.
            if (!await db.Groups.AnyAsync(g => g.Id == model.GroupId))
                return Replies.Refuse(NoGroup);
            model.Id = 0;
            model.Group = null;
            model.Oprator = http.User.Operator();
            model.Timestamp = DateTime.Now;
            db.Staffs.Add(model);
            return await Replies.SaveAsync(db);
        });
        evtano.MapPut("staff/{id:int}", async (int id, Staff model, StubDb db, HttpContext http) =>
        {
            var staff = await db.Staffs.FindAsync(id);
            if (staff is null)
                return Replies.Refuse(MySettings.NodataString);
            if (!await db.Groups.AnyAsync(g => g.Id == model.GroupId))
                return Replies.Refuse(NoGroup);
            // Scalar fields only: the Group object the edit page sends back is not written.
            model.Id = id;
            db.Entry(staff).CurrentValues.SetValues(model);
            staff.Oprator = http.User.Operator();
            staff.Timestamp = DateTime.Now;
            return await Replies.SaveAsync(db);
        });
        evtano.MapDelete("staff/{id:int}", async (int id, StubDb db) =>
        {
            // Piece work names staff by name and number, not by key, so it stays as recorded.
            var staff = await db.Staffs.FindAsync(id);
            if (staff is null)
                return Replies.Refuse(MySettings.NodataString);
            db.Staffs.Remove(staff);
            return await Replies.SaveAsync(db);
        });
    }
}
