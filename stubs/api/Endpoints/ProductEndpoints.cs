// Part of the web API stand-in: products, and the object storage that holds their images.
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Models.Statics;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;

namespace Stubs.Api.Endpoints;

public static class ProductEndpoints
{
    public static void Map(RouteGroupBuilder evtano, RouteGroupBuilder api, RouteGroupBuilder storage)
    {
        evtano.MapGet("product", async (StubDb db) => await Products(db).ToListAsync());

        // ismarkd=False means all products; category holds ids joined by "_".
        evtano.MapGet("product/search", async (string? search, bool? ismarkd, string? category, StubDb db) =>
        {
            var query = Products(db);
            if (!string.IsNullOrEmpty(search))
                query = query.Where(p => p.Name.Contains(search));
            if (ismarkd == true)
                query = query.Where(p => p.IsMarked);
            var ids = (category ?? "").Split('_', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
            if (ids.Count > 0)
                query = query.Where(p => ids.Contains(p.CategoryId));
            return await query.ToListAsync();
        });

        evtano.MapGet("product/{id:int}", async (int id, StubDb db) =>
            await Products(db).FirstOrDefaultAsync(p => p.Id == id) is { } product ? Results.Ok(product) : Results.NotFound());

        evtano.MapPost("product/create", async (Product model, StubDb db, HttpContext http) =>
        {
            model.Id = 0;
            model.Category = null;
            model.Oprator = http.User.Operator();
            model.Timestamp = DateTime.Now;
            db.Products.Add(model);
            return await Replies.SaveAsync(db);
        });

        // The stock quantity is kept: only stock movements change it.
        evtano.MapPut("product/{id:int}", async (int id, Product model, StubDb db, HttpContext http) =>
        {
            var product = await db.Products.FirstOrDefaultAsync(p => p.Id == id);
            if (product is null)
                return Replies.Refuse(MySettings.NodataString);
            product.Name = model.Name;
            product.CategoryId = model.CategoryId;
            product.Price = model.Price;
            product.Price2 = model.Price2;
            product.IsMarked = model.IsMarked;
            product.ImageUrl = model.ImageUrl;
            product.Thumbnail = model.Thumbnail;
            product.ImageName = model.ImageName;
            product.Oprator = http.User.Operator();
            product.Timestamp = DateTime.Now;
            return await Replies.SaveAsync(db);
        });

        evtano.MapDelete("product/{id:int}", async (int id, StubDb db) =>
        {
            var product = await db.Products.FirstOrDefaultAsync(p => p.Id == id);
            if (product is null)
                return Replies.Refuse(MySettings.NodataString);
            db.Products.Remove(product);
            return await Replies.SaveAsync(db);
        });

        // Answers, in RspData, an address on this server that takes the image's PUT.
        api.MapGet("GeneratePresignedUrl", (string key, HttpContext http) =>
        {
            var path = string.Join('/', key.Split('/').Select(Uri.EscapeDataString));
            return Results.Ok(new ErrMessage { RspData = $"{http.Request.Scheme}://{http.Request.Host}/storage/{path}" });
        }).RequireAuthorization();

        // The object storage: takes the PUT at the pre-signed address and serves the file back,
        // from files under the StoragePath setting.
        storage.MapPut("{**key}", async (string key, HttpContext http, IConfiguration config) =>
        {
            // A pre-signed address carries its own permission; a request that also signs in is refused.
            if (http.Request.Headers.Authorization.Count > 0)
                return Results.BadRequest("Only one authentication method is allowed.");
            var file = StoredFile(config, key);
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            await using (var stream = File.Create(file))
                await http.Request.Body.CopyToAsync(stream);
            return Results.Ok();
        });
        storage.MapGet("{**key}", (string key, IConfiguration config) =>
        {
            var file = StoredFile(config, key);
            new FileExtensionContentTypeProvider().TryGetContentType(file, out var type);
            return File.Exists(file) ? Results.File(file, type ?? "application/octet-stream") : Results.NotFound();
        });
    }

    private static IQueryable<Product> Products(StubDb db) =>
        db.Products.AsNoTracking().Include(p => p.Category).ThenInclude(c => c!.Parent);

    private static string StoredFile(IConfiguration config, string key) =>
        Path.Combine(Path.GetFullPath(config["StoragePath"] ?? "storage"), key);
}
