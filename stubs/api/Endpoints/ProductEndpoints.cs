// Part of the web API stand-in: products, and the object storage that holds their images.
using System.Collections.Concurrent;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Models.Statics;
using Microsoft.AspNetCore.Routing.Patterns;
using Microsoft.EntityFrameworkCore;

namespace Stubs.Api.Endpoints;

public static class ProductEndpoints
{
    /// <summary>The stored images by key, with their content type, for the server's lifetime.</summary>
    private static readonly ConcurrentDictionary<string, (byte[] Data, string Type)> storage = new();

    public static void Map(RouteGroupBuilder evtano, RouteGroupBuilder api)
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

        // The storage lives at /storage/, outside the api group, as the image base address says.
        api.MapPut("storage/{**key}", async (string key, HttpContext http) =>
        {
            // A pre-signed address carries its own permission; a request that also signs in is refused.
            if (http.Request.Headers.Authorization.Count > 0)
                return Results.BadRequest("Only one authentication method is allowed.");
            using var data = new MemoryStream();
            await http.Request.Body.CopyToAsync(data);
            storage[key] = (data.ToArray(), http.Request.ContentType ?? "application/octet-stream");
            return Results.Ok();
        }).Add(AtRoot("storage/{**key}"));
        api.MapGet("storage/{**key}", (string key) =>
            storage.TryGetValue(key, out var file) ? Results.File(file.Data, file.Type) : Results.NotFound())
            .Add(AtRoot("storage/{**key}"));
    }

    private static IQueryable<Product> Products(StubDb db) =>
        db.Products.AsNoTracking().Include(p => p.Category).ThenInclude(c => c!.Parent);

    /// <summary>Moves an endpoint of the group to the given path at the server's root.</summary>
    private static Action<EndpointBuilder> AtRoot(string pattern) =>
        builder => ((RouteEndpointBuilder)builder).RoutePattern = RoutePatternFactory.Parse(pattern);
}
