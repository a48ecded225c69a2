// Part of the web API stand-in: daily and monthly wages.
using BELVIRIA.Shared.Models.DB;
using Microsoft.EntityFrameworkCore;

namespace Stubs.Api.Endpoints;

public static class SalaryEndpoints
{
    public static void Map(RouteGroupBuilder evtano)
    {
        evtano.MapGet("salary", async (DateTime dt, StubDb db) =>
        {
            var (settings, staffs) = await BasisAsync(db);
            return Day(await PiecesAsync(db, dt.Date, dt.Date.AddDays(1)), settings, staffs);
        });

        // The month is the sum of its days, so it agrees with the daily page; every staff member
        // appears with their base salary.
        evtano.MapGet("salary/month", async (DateTime dt, StubDb db) =>
        {
            var (settings, staffs) = await BasisAsync(db);
            var first = new DateTime(dt.Year, dt.Month, 1);
            var days = (await PiecesAsync(db, first, first.AddMonths(1))).GroupBy(p => p.DateTime!.Value.Date)
                .SelectMany(d => Day(d.ToList(), settings, staffs));
            var rows = staffs.Select(s => Row<SalaryClassMonth>(s.Name, staffs)).ToDictionary(r => r.StaffName);
            foreach (var d in days)
            {
                if (!rows.TryGetValue(d.StaffName, out var row))
                    rows[d.StaffName] = row = Row<SalaryClassMonth>(d.StaffName, staffs, d.StaffID);
                row.SingleSalary += d.SingleSalary;
                row.GroupAvage += d.GroupAvage;
                row.GroupAvageOvertime += d.GroupAvageOvertime;
            }
            return rows.Values.OrderBy(r => r.StaffID ?? int.MaxValue).ThenBy(r => r.StaffName).ToList();
        });
    }

    static async Task<(Settings, List<Staff>)> BasisAsync(StubDb db) =>
        (await db.Settings.AsNoTracking().FirstOrDefaultAsync(s => s.Id == 1) ?? new Settings(),
         await db.Staffs.AsNoTracking().Include(s => s.Group).ToListAsync());

    static Task<List<Piece>> PiecesAsync(StubDb db, DateTime from, DateTime until) =>
        db.Pieces.AsNoTracking().Where(p => p.DateTime >= from && p.DateTime < until).ToListAsync();

    static T Row<T>(string name, List<Staff> staffs, int? staffId = null) where T : SalaryClass, new()
    {
        var staff = staffs.FirstOrDefault(s => s.Name == name);
        var row = new T
        {
            StaffID = staff?.StaffID ?? staffId,
            StaffName = name,
            Group = staff?.Group?.Name ?? "",
            SingleSalary = 0,
            GroupAvage = 0,
            GroupAvageOvertime = 0,
        };
        if (row is SalaryClassMonth month)
            month.Salary = staff?.Salary ?? 0;
        return row;
    }

    /// <summary>
    /// One day's wages: single entries go to their maker, a group's normal-time and overtime
    /// amounts are each shared evenly by the staff with such entries in that group, and with the
    /// master setting on the master earns Quantity × Price2. Price already holds any overtime raise.
    /// </summary>
    static List<SalaryClass> Day(List<Piece> pieces, Settings settings, List<Staff> staffs)
    {
        var rows = new Dictionary<string, SalaryClass>();
        SalaryClass RowOf(string name, int? staffId) =>
            rows.TryGetValue(name, out var row) ? row : rows[name] = Row<SalaryClass>(name, staffs, staffId);
        static decimal Amount(Piece p) => (p.Quantity ?? 0) * p.Price;

        foreach (var p in pieces.Where(p => p.IsSingle))
            RowOf(p.StaffName, p.StaffID).SingleSalary += Amount(p);
        foreach (var g in pieces.Where(p => !p.IsSingle).GroupBy(p => (p.Group, Overtime: settings.IsOverTime(p.DateTime!.Value))))
        {
            var members = g.Select(p => (p.StaffName, p.StaffID)).DistinctBy(m => m.StaffName).ToList();
            var share = g.Sum(Amount) / members.Count;
            foreach (var (name, staffId) in members)
            {
                var row = RowOf(name, staffId);
                if (g.Key.Overtime)
                    row.GroupAvageOvertime += share;
                else
                    row.GroupAvage += share;
            }
        }
        if (settings.IsShifu)
            foreach (var p in pieces.Where(p => !string.IsNullOrEmpty(p.StaffName2)))
                RowOf(p.StaffName2, null).SingleSalary += (p.Quantity ?? 0) * p.Price2;

        foreach (var row in rows.Values)
        {
            row.SingleSalary = Math.Round(row.SingleSalary!.Value, 2, MidpointRounding.AwayFromZero);
            row.GroupAvage = Math.Round(row.GroupAvage!.Value, 2, MidpointRounding.AwayFromZero);
            row.GroupAvageOvertime = Math.Round(row.GroupAvageOvertime!.Value, 2, MidpointRounding.AwayFromZero);
        }
        return rows.Values.OrderBy(r => r.StaffID ?? int.MaxValue).ThenBy(r => r.StaffName).ToList();
    }
}
