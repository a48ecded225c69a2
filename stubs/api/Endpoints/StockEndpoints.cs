// Part of the web API stand-in: stock in/out and stock levels.
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Statics;
using Microsoft.EntityFrameworkCore;

namespace Stubs.Api.Endpoints;

public static class StockEndpoints
{
    public static void Map(RouteGroupBuilder evtano)
    {
        // A batch of movements (in > 0, out < 0): the rows and the products' quantities are saved
        // together.
        evtano.MapPost("stock", async (List<Stock> models, StubDb db, HttpContext http) =>
        {
            var ids = models.Select(m => m.ProductId).Distinct().ToList();
            var products = await db.Products.Where(p => ids.Contains(p.Id)).ToDictionaryAsync(p => p.Id);
            if (models.Count == 0 || products.Count != ids.Count)
                return Replies.Refuse(MySettings.NodataString);
            foreach (var m in models)
            {
                m.Id = 0;
                m.Product = null;
                m.Oprator = http.User.Operator();
                m.Timestamp = DateTime.Now;
                products[m.ProductId].Quantity += m.Quantity ?? 0;
                db.Stocks.Add(m);
            }
            return await Replies.SaveAsync(db);
        });

        // Deleting a movement takes its effect off the product's quantity.
        evtano.MapDelete("stock/{id:int}", async (int id, StubDb db) =>
        {
            var stock = await db.Stocks.Include(s => s.Product).FirstOrDefaultAsync(s => s.Id == id);
            if (stock is null)
                return Replies.Refuse(MySettings.NodataString);
            stock.Product!.Quantity -= stock.Quantity ?? 0;
            db.Stocks.Remove(stock);
            return await Replies.SaveAsync(db);
        });

        // The movements of an inclusive range of days, of one product (0 = all), whose product
        // name, remark or operator contains the search text.
        evtano.MapGet("stock/where", async (DateTime? date1, DateTime? date2, int? productid, string? search, StubDb db) =>
        {
            var from = (date1 ?? DateTime.Today).Date;
            var until = (date2 ?? DateTime.Today).Date.AddDays(1);
            search ??= "";
            return await Stocks(db)
                .Where(s => s.Timestamp >= from && s.Timestamp < until
                    && (productid == null || productid == 0 || s.ProductId == productid)
                    && (s.Product!.Name.Contains(search) || s.Remarks.Contains(search) || s.Oprator.Contains(search)))
                .ToListAsync();
        });

        evtano.MapGet("stock/product/{id:int}", async (int id, StubDb db) =>
            await Stocks(db).Where(s => s.ProductId == id).ToListAsync());

        // The piece work done on one product (the card on the stock-levels page).
        evtano.MapGet("piece/product/{id:int}", async (int id, StubDb db) =>
            await PieceEndpoints.WithProduct(db).Where(p => p.ProductId == id).ToListAsync());
    }

    static IQueryable<Stock> Stocks(StubDb db) =>
        db.Stocks.AsNoTracking().Include(s => s.Product).ThenInclude(p => p!.Category).ThenInclude(c => c!.Parent);
}
