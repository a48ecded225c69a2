// Part of the web API stand-in: piece work.
using System.Globalization;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Statics;
using Microsoft.EntityFrameworkCore;

namespace Stubs.Api.Endpoints;

public static class PieceEndpoints
{
    public static void Map(RouteGroupBuilder evtano)
    {
        // The entries of an inclusive range of days (today when a date is missing) whose product or
        // staff name contains the search text. The page sends empty dates before a range is picked,
        // which a DateTime? parameter refuses, so the dates arrive as text.
        evtano.MapGet("piece/wherebydates", async (string? dt1, string? dt2, string? search, StubDb db) =>
        {
            static DateTime DayOf(string? text) =>
                DateTime.TryParse(text, CultureInfo.InvariantCulture, out var day) ? day.Date : DateTime.Today;
            var from = DayOf(dt1);
            var until = DayOf(dt2).AddDays(1);
            search ??= "";
            return await WithProduct(db)
                .Where(p => p.DateTime >= from && p.DateTime < until
                    && (p.StaffName.Contains(search) || p.Product!.Name.Contains(search)))
                .OrderBy(p => p.DateTime).ToListAsync();
        });

        // Every entry of one day, for all staff; the page filters by staff and product itself.
        evtano.MapGet("piece/where", async (DateTime date, StubDb db) =>
            await WithProduct(db).Where(p => p.DateTime >= date.Date && p.DateTime < date.Date.AddDays(1))
                .OrderBy(p => p.DateTime).ToListAsync());

        // A new entry: the staff number comes from the staff record, the prices are kept as sent
        // (the form worked out any overtime raise and the user may have changed them), and the
        // product's stock grows by the quantity made; deleting the entry takes it back.
        evtano.MapPost("piece/create", async (Piece model, StubDb db, HttpContext http) =>
        {
            var product = await db.Products.FindAsync(model.ProductId);
            if (product is null)
                return Replies.Refuse("请选择一个产品。");
            if ((model.Quantity ?? 0) <= 0)
                return Replies.Refuse("数量必须大于0");
            if (string.IsNullOrEmpty(model.StaffName))
                return Replies.Refuse("姓名不能为空。");
            var staff = await db.Staffs.AsNoTracking().FirstOrDefaultAsync(s => s.Name == model.StaffName);
            if (staff is null)
                return Replies.Refuse($"没有名为{model.StaffName}的员工。");
            // What is made goes into stock.
            product.Quantity += model.Quantity!.Value;
            db.Pieces.Add(new Piece
            {
                ProductId = model.ProductId,
                Quantity = model.Quantity,
                Price = model.Price,
                Price2 = model.Price2,
                StaffID = staff.StaffID,
                StaffName = model.StaffName,
                StaffName2 = model.StaffName2 ?? "",
                Group = model.Group ?? "",
                DateTime = model.DateTime ?? DateTime.Now,
                Oprator = http.User.Operator(),
                Timestamp = DateTime.Now,
            });
            return await Replies.SaveAsync(db);
        });

        evtano.MapDelete("piece/{id:int}", async (int id, StubDb db) =>
        {
            var piece = await db.Pieces.Include(p => p.Product).FirstOrDefaultAsync(p => p.Id == id);
            if (piece is null)
                return Replies.Refuse(MySettings.NodataString);
            piece.Product!.Quantity -= piece.Quantity ?? 0;
            db.Pieces.Remove(piece);
            return await Replies.SaveAsync(db);
        });
    }

    /// <summary>Entries with their product, its category and the category's parent.</summary>
    public static IQueryable<Piece> WithProduct(StubDb db) =>
        db.Pieces.AsNoTracking().Include(p => p.Product).ThenInclude(p => p!.Category).ThenInclude(c => c!.Parent);
}
