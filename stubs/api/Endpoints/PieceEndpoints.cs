// Part of the web API stand-in: piece work.
using Microsoft.EntityFrameworkCore;

namespace Stubs.Api.Endpoints;

public static class PieceEndpoints
{
    public static void Map(RouteGroupBuilder evtano)
    {
        // The entries of an inclusive range of days (today when a date is missing) whose product or
        // staff name contains the search text.
        evtano.MapGet("piece/wherebydates", async (DateTime? dt1, DateTime? dt2, string? search, StubDb db) =>
        {
            var from = (dt1 ?? DateTime.Today).Date;
            var until = (dt2 ?? DateTime.Today).Date.AddDays(1);
            search ??= "";
            return await db.Pieces.AsNoTracking().Include(p => p.Product).ThenInclude(p => p!.Category).ThenInclude(c => c!.Parent)
                .Where(p => p.DateTime >= from && p.DateTime < until
                    && (p.StaffName.Contains(search) || p.Product!.Name.Contains(search)))
                .OrderBy(p => p.DateTime).ToListAsync();
        });
    }
}
