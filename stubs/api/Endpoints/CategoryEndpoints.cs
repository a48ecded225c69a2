// Part of the web API stand-in: categories and groups.
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Statics;
using Microsoft.EntityFrameworkCore;

namespace Stubs.Api.Endpoints;

public static class CategoryEndpoints
{
    public static void Map(RouteGroupBuilder evtano)
    {
        // Roots with their children (one level); a child's Parent is left out by the cycle rule.
        evtano.MapGet("category", async (StubDb db) =>
            await db.Categories.AsNoTracking().Include(c => c.Children).Where(c => c.ParentId == null).ToListAsync());
        evtano.MapGet("category/root", async (StubDb db) =>
            await db.Categories.AsNoTracking().Where(c => c.ParentId == null).ToListAsync());
        evtano.MapGet("category/{id:int}", async (int id, StubDb db) =>
            await db.Categories.AsNoTracking().FirstOrDefaultAsync(c => c.Id == id) is { } category
                ? Results.Ok(category) : Results.NotFound());
        evtano.MapPost("category/create", async (Category model, StubDb db, HttpContext http) =>
        {
            var entity = new Category();
            if (await CopyCategoryAsync(db, 0, model, entity, http) is { } refused)
                return refused;
            db.Categories.Add(entity);
            return await Replies.SaveAsync(db);
        });
        evtano.MapPut("category/{id:int}", async (int id, Category model, StubDb db, HttpContext http) =>
        {
            if (await db.Categories.FindAsync(id) is not { } entity)
                return Replies.Refuse(MySettings.NodataString);
            if (await CopyCategoryAsync(db, id, model, entity, http) is { } refused)
                return refused;
            return await Replies.SaveAsync(db);
        });
        // Children and products refer to a category without cascade, so the database refuses
        // to delete one still in use and SaveAsync answers ForeignkeyFailsString.
        evtano.MapDelete("category/{id:int}", async (int id, StubDb db) =>
        {
            if (await db.Categories.FindAsync(id) is not { } entity)
                return Replies.Refuse(MySettings.NodataString);
            db.Categories.Remove(entity);
            return await Replies.SaveAsync(db);
        });

        // Group 1 (单算) is listed, since the staff and piece forms offer it, but is kept as it is.
        evtano.MapGet("group", async (StubDb db) => await db.Groups.AsNoTracking().ToListAsync());
        evtano.MapGet("group/{id:int}", async (int id, StubDb db) =>
            await db.Groups.AsNoTracking().FirstOrDefaultAsync(g => g.Id == id) is { } group
                ? Results.Ok(group) : Results.NotFound());
        evtano.MapPost("group/create", async (Group model, StubDb db, HttpContext http) =>
        {
            db.Groups.Add(new Group { Name = model.Name, Oprator = http.User.Operator(), Timestamp = DateTime.Now });
            return await Replies.SaveAsync(db);
        });
        evtano.MapPut("group/{id:int}", async (int id, Group model, StubDb db, HttpContext http) =>
        {
            if (id == 1)
                return Replies.Refuse(MySettings.FailedString);
            if (await db.Groups.FindAsync(id) is not { } entity)
                return Replies.Refuse(MySettings.NodataString);
            entity.Name = model.Name;
            entity.Oprator = http.User.Operator();
            entity.Timestamp = DateTime.Now;
            return await Replies.SaveAsync(db);
        });
        // Staff refer to their group without cascade, so a group with staff is refused.
        evtano.MapDelete("group/{id:int}", async (int id, StubDb db) =>
        {
            if (id == 1)
                return Replies.Refuse(MySettings.FailedString);
            if (await db.Groups.FindAsync(id) is not { } entity)
                return Replies.Refuse(MySettings.NodataString);
            db.Groups.Remove(entity);
            return await Replies.SaveAsync(db);
        });
    }

    /// <summary>
    /// Copies the fields a form edits. ParentId 0 ("无上级") means none; a parent must be another
    /// root, and a category with children stays a root, so the tree keeps two levels.
    /// </summary>
    static async Task<IResult?> CopyCategoryAsync(StubDb db, int id, Category model, Category entity, HttpContext http)
    {
        var parentId = model.ParentId > 0 ? model.ParentId : null;
        if (parentId != null && (parentId == id
            || !await db.Categories.AnyAsync(c => c.Id == parentId && c.ParentId == null)
            || await db.Categories.AnyAsync(c => c.ParentId == id)))
            return Replies.Refuse(MySettings.FailedString);
        entity.CategoryName = model.CategoryName;
        entity.CategoryPrice = model.CategoryPrice;
        entity.CategoryPrice2 = model.CategoryPrice2;
        entity.ParentId = parentId;
        entity.Oprator = http.User.Operator();
        entity.Timestamp = DateTime.Now;
        return null;
    }
}
