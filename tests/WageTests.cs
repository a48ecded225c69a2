/*
 * Integration tests that seed wage data through the harness's server, then check the daily and
 * monthly wage pages, the production report page, and the server's wage, month and report
 * endpoints. Pages are checked by rendering them, flattening table rows to text with Rows, and
 * driving the pickers and search fields. Endpoints are checked by calling them through GetAsync,
 * which signs in once per test instance. Each test seeds its own data with Seed, which sets the
 * settings, groups, staff and products before adding the test's entries.
 */
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Tests.Harness;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using DailyWages = BELVIRIA.Shared.Pages.Salary.Index;
using MonthlyWages = BELVIRIA.Shared.Pages.Salary.Month;
using Page = Bunit.IRenderedComponent<BELVIRIA.Shared.Base.Shared.MainLayout>;
using Report = BELVIRIA.Shared.Pages.Reports.TodaysProducts;

namespace BELVIRIA.Tests;

/// <summary>
/// Daily and monthly wages, the production report, and the wage rules of the stub server.
/// </summary>
public class WageTests : AppTest
{
    /// <summary>
    /// Upper bound for every WaitForAssertion, since the pages load their rows asynchronously.
    /// </summary>
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Base date for Entry: 5 March 2025, with entry times given as day and hour offsets from
    /// midnight.
    /// </summary>
    static readonly DateTime Day = new(2025, 3, 5);
    // The sign-in stand-in keeps its codes for all servers of the process: a number of this
    // class's own keeps classes running side by side from taking each other's code.
    const string Phone = "13900000902";

    [Fact]
    public async Task DailyWagesOfTheDateInTheAddressWithSearchAndAnotherDate()
    {
        // Alice and Bob each make 25×2=50 in A组. The 1×7 entry falls on 6 March and only shows
        // after the date changes.
        Seed(Entry("Alice", "A组", 10, 25, 2M), Entry("Bob", "A组", 11, 25, 2M), Entry("Alice", "", 10, 1, 7M, days: 1));
        await SignInAsync(Phone);
        Nav.NavigateTo("salary/2025-03-05");
        var page = RenderPage<DailyWages>(("dt", (DateTime?)Day));
        page.WaitForAssertion(() => Assert.Equal(["1 Alice 50.00", "2 Bob 50.00"], Rows(page)), Wait);
        Assert.Contains("100.00", page.Find("tfoot").TextContent);
        // The picker must show the date taken from the dt parameter, not today.
        Assert.Equal("03/05/2025", page.FindComponent<MudDatePicker>().Find("input").GetAttribute("value"));

        // Lower-case "bo" still finds Bob, and his first cell stays 2 even though Alice is
        // filtered out.
        page.FindComponent<MudTextField<string>>().Find("input").Change("bo");
        page.WaitForAssertion(() => Assert.Equal(["2 Bob 50.00"], Rows(page)), Wait);

        page.FindComponent<MudTextField<string>>().Find("input").Change("");
        // On 6 March the only entry is Alice's 1×7=7.00.
        await PickDate(page, Day.AddDays(1));
        page.WaitForAssertion(() => Assert.Equal(["1 Alice 7.00"], Rows(page)), Wait);
    }

    [Fact]
    public async Task MonthlyWagesAddTheBaseSalaryOfEveryStaffMember()
    {
        // The page's date is 15 March. Alice has 10×10 on the 5th and 5×10 on the 25th, making
        // 150. Bob's entry falls on 4 April, so his March subtotal is 0.
        Seed(Entry("Alice", "", 10, 10, 10M), Entry("Alice", "", 10, 5, 10M, days: 20), Entry("Bob", "", 10, 1, 10M, days: 30));
        await SignInAsync(Phone);
        var page = RenderPage<MonthlyWages>(("dt", (DateTime?)Day.AddDays(10)));
        page.WaitForAssertion(() => Assert.Equal(["1 Alice 150.00 3,000.00 3,150.00", "2 Bob 0.00 2,000.00 2,000.00", "3 Carol 0.00 1,000.00 1,000.00"], Rows(page)), Wait);
        // Three staff rows must fit on a single page.
        Assert.Empty(page.FindAll(".mud-table-pagination"));
        page.FindComponent<MudTextField<string>>().Find("input").Change("car");
        page.WaitForAssertion(() => Assert.Equal(["3 Carol 0.00 1,000.00 1,000.00"], Rows(page)), Wait);

        page.FindComponent<MudTextField<string>>().Find("input").Change("");
        // April holds Bob's 1×10 entry, so his total is 2000+10=2010.
        await PickDate(page, new DateTime(2025, 4, 1));
        page.WaitForAssertion(() => Assert.Contains("2 Bob 10.00 2,000.00 2,010.00", Rows(page)), Wait);
    }

    [Fact]
    public async Task ReportShowsTheEntriesByProductCategoryAndDay()
    {
        var today = DateTime.Today;
        // Two entries for today and one for yesterday. The report starts on today, so only 3 and 4
        // pieces are shown at first.
        Seed(Entry("Alice", "", 9, 3, 2M, on: today), Entry("Bob", "", 9, 4, 1.5M, product: "P2", on: today), Entry("Bob", "", 9, 5, 2M, on: today.AddDays(-1)));
        await SignInAsync(Phone);
        var page = RenderPage<Report>();
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("td[data-label=单价]").Count), Wait);
        // The product cell combines the category and product name (布P1), followed by the quantity.
        Assert.Equal(["布P1 3", "裤P2 4"], Rows(page, "#BELVIRIA_Shared_Models_Models_ProductSl"));

        Tab(page, "分类");
        // P2's category is the child 裤 of 布, so its full name reads 布-裤.
        page.WaitForAssertion(() => Assert.Equal(["显示详情 布 3", "显示详情 布-裤 4"], Rows(page, "#BELVIRIA_Shared_Models_Models_ProductCategorySl")), Wait);
        // Clicks the details button in the row whose text contains 布-裤.
        page.FindAll("button").First(b => b.TextContent.Contains("显示详情") && b.ParentElement!.ParentElement!.TextContent.Contains("布-裤")).Click();
        page.WaitForAssertion(() => Assert.Contains("P2", page.Find("#BELVIRIA_Shared_Models_Models_ProductCategorySl table table").TextContent), Wait);
        OpenChart(page);

        Tab(page, "数量");
        // The day's total is 3+4=7 pieces.
        page.WaitForAssertion(() => Assert.Equal([$"{DateOnly.FromDateTime(today)} 7"], Rows(page, "#BELVIRIA_Shared_Models_Models_ProductDateSl")), Wait);
        OpenChart(page);

        // Widening the range to yesterday adds Bob's 5-piece entry, giving three rows. Both
        // callbacks run on the renderer's dispatcher, as a user's pick would.
        await page.InvokeAsync(() => page.FindComponent<MudDateRangePicker>().Instance.DateRangeChanged.InvokeAsync(new DateRange(today.AddDays(-1), today)));
        await page.InvokeAsync(() => page.FindComponent<MudDateRangePicker>().Instance.PickerClosed.InvokeAsync());
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("td[data-label=单价]").Count), Wait);
        page.FindComponent<MudTextField<string>>().Find("input").Change("Bob");
        // Searching by staff name keeps Bob's two entries, one from each day.
        page.WaitForAssertion(() => Assert.Equal(["Bob", "Bob"], page.FindAll("td[data-label=姓名]").Select(t => t.TextContent)), Wait);
    }

    [Theory]
    [InlineData(true, 1.5)]
    [InlineData(false, 0)]
    public async Task GroupsShareEvenlyOvertimeApartSingleToTheMakerMasterByPrice2(bool shifu, decimal masterPay)
    {
        // Regular A组 work is 50+50=100, split into 50 each. Alice's 18:00 entry, 10×2.3=23, stays
        // with her alone as overtime. Carol's single-count 3×1.5=4.5 plus her group-less 1×1 makes
        // 5.5. With shifu on, master Bob gets 3×0.5=1.5.
        Seed(shifu,
            Entry("Alice", "A组", 10, 25, 2M), Entry("Bob", "A组", 17, 25, 2M),
            Entry("Alice", "A组", 18, 10, 2.3M),
            Entry("Carol", "单算", 9, 3, 1.5M, master: "Bob"), Entry("Carol", "", 9, 1, 1M));
        // Carol is reported in B组, taken from her staff record, not from the entry's group label.
        var rows = await GetAsync<List<SalaryClass>>("evtano/salary?dt=2025-03-05");
        Assert.Equal([
            (1, "Alice", "A组", 50M, 23M, 0M),
            (2, "Bob", "A组", 50M, 0M, masterPay),
            (3, "Carol", "B组", 0M, 0M, 5.5M)],
            rows.Select(r => (r.StaffID, r.StaffName, r.Group, r.GroupAvage, r.GroupAvageOvertime, r.SingleSalary)).ToList<(int?, string, string, decimal?, decimal?, decimal?)>());
    }

    [Fact]
    public async Task SharesAreRoundedToCentsAndNumbersComeFromTheStaffRecord()
    {
        // A组 earns 50+25+25=100, and 100/3 rounds to 33.33 for each member. Alice's entry carries
        // ID 77, yet she is reported as 1.
        Seed(Entry("Alice", "A组", 9, 50, 1M, staffId: 77), Entry("Bob", "A组", 9, 25, 1M), Entry("Carol", "A组", 9, 25, 1M));
        var rows = await GetAsync<List<SalaryClass>>("evtano/salary?dt=2025-03-05");
        Assert.Equal([(1, 33.33M), (2, 33.33M), (3, 33.33M)], rows.Select(r => (r.StaffID, r.Subtotal)).ToList<(int?, decimal?)>());
        // Nothing is seeded on 6 March.
        Assert.Empty(await GetAsync<List<SalaryClass>>("evtano/salary?dt=2025-03-06"));
    }

    [Fact]
    public async Task MonthAddsUpItsDaysAndListsEveryStaffMember()
    {
        // Day one Alice works alone in A组, day two Alice and Bob share it: the month adds the
        // daily shares (150 and 50), not a share of the month's total (100 each).
        Seed(Entry("Alice", "A组", 9, 100, 1M), Entry("Alice", "A组", 9, 50, 1M, days: 1), Entry("Bob", "A组", 9, 50, 1M, days: 1),
            Entry("Bob", "A组", 9, 1000, 1M, days: 27));
        // Bob's 1000-piece entry lands on 1 April, outside March, so it adds nothing to his month.
        var rows = await GetAsync<List<SalaryClassMonth>>("evtano/salary/month?dt=2025-03-17");
        Assert.Equal([("Alice", 150M, 3000M, 3150M), ("Bob", 50M, 2000M, 2050M), ("Carol", 0M, 1000M, 1000M)],
            rows.Select(r => (r.StaffName, r.Subtotal, r.Salary, r.Total)).ToList<(string, decimal?, decimal, decimal?)>());
    }

    [Fact]
    public async Task ReportEntriesOfAnInclusiveRangeMatchingProductOrStaffName()
    {
        // Bob's P2 entry is on 6 March at 23:00 and his P1 entry on 7 March at 00:00.
        Seed(Entry("Alice", "", 9, 1, 1M), Entry("Bob", "", 23, 1, 1M, product: "P2", days: 1), Entry("Bob", "", 0, 1, 1M, days: 2),
            Entry("Carol", "", 9, 1, 1M, on: DateTime.Today));
        async Task<string[]> Names(string query) =>
            (await GetAsync<List<Piece>>($"evtano/piece/wherebydates?{query}")).Select(p => $"{p.StaffName}:{p.ProductName}").ToArray();
        // A range ending on the 6th includes the 23:00 entry but not midnight of the 7th, so the
        // end date covers the whole day.
        Assert.Equal(["Alice:P1", "Bob:P2"], await Names("dt1=2025-03-05&dt2=2025-03-06&search="));
        Assert.Equal(["Bob:P2"], await Names("dt1=2025-03-05&dt2=2025-03-07&search=P2"));
        Assert.Equal(["Bob:P2", "Bob:P1"], await Names("dt1=2025-03-05&dt2=2025-03-07&search=Bob"));
        // With both dates empty, only Carol's entry dated today comes back.
        Assert.Equal(["Carol:P1"], await Names("dt1=&dt2=&search="));
        // The only entry on the 6th is Bob's P2, whose category's full name joins parent and
        // child.
        Assert.Equal("布-裤", (await GetAsync<List<Piece>>("evtano/piece/wherebydates?dt1=2025-03-06&dt2=2025-03-06&search=")).Single().Product!.Category!.FullName);
    }

    /// <summary>
    /// The entry's time is (on, or Day) plus days and hours. Price2 is fixed at 0.5, and the
    /// Product is a placeholder that Seed replaces.
    /// </summary>
    static Piece Entry(string staff, string group, int hour, decimal quantity, decimal price, int days = 0, string product = "P1",
        string master = "", int? staffId = null, DateTime? on = null) => new()
        {
            StaffName = staff, StaffID = staffId, Group = group, Quantity = quantity, Price = price, StaffName2 = master, Price2 = 0.5M,
            DateTime = (on ?? Day).AddDays(days).AddHours(hour), Product = new Product { Name = product },
        };

    /// <summary>
    /// Seeds with the master rule off.
    /// </summary>
    void Seed(params Piece[] entries) => Seed(false, entries);

    /// <summary>
    /// Overtime +0.30 from 18:00; Alice and Bob in A组 with base 3000 and 2000, Carol in B组 with
    /// 1000; P1 in 布 and P2 in 布-裤; then the entries.
    /// </summary>
    void Seed(bool shifu, params Piece[] entries) => Server.Data(db =>
    {
        // Assumes the settings row with key 1 already exists.
        var s = db.Settings.Find(1)!;
        (s.IsUseOverTime, s.OverTimePlanNum, s.IsShifu) = (true, 0.30M, shifu);
        // Alice and Bob share the same Group instance, so they are stored in one group.
        var (a, b) = (new Group { Name = "A组" }, new Group { Name = "B组" });
        db.Staffs.AddRange(new Staff { StaffID = 1, Name = "Alice", Group = a, Salary = 3000 }, new Staff { StaffID = 2, Name = "Bob", Group = a, Salary = 2000 },
            new Staff { StaffID = 3, Name = "Carol", Group = b, Salary = 1000 });
        var cloth = new Category { CategoryName = "布" };
        var products = new[] { new Product { Name = "P1", Category = cloth }, new Product { Name = "P2", Category = new Category { CategoryName = "裤", Parent = cloth } } };
        db.Products.AddRange(products);
        foreach (var e in entries)
            e.Product = products.Single(p => p.Name == e.ProductName);
        db.Pieces.AddRange(entries);
        return db.SaveChanges();
    });

    /// <summary>
    /// Each test gets its own instance, so sign-in happens at most once per test.
    /// </summary>
    bool signedIn;

    async Task<T> GetAsync<T>(string url) where T : class
    {
        // The ticket exchange happens only after SignInAsync. If LoginFromTicket returns false,
        // the next call tries again.
        var http = Services.GetRequiredService<IHttpClient>();
        if (!signedIn)
        {
            await SignInAsync(Phone);
            signedIn = await http.LoginFromTicket();
        }
        // The non-null assertion assumes every endpoint called here returns a body.
        return (await http.GetAsync<T>(url))!;
    }

    /// <summary>The rows of a table as text, cells joined by spaces.</summary>
    static string[] Rows(Page page, string table = "") =>
        page.FindAll($"{table} tbody.mud-table-body > tr").Select(r =>
            string.Join(" ", r.Children.Where(c => c.LocalName == "td").Select(t => t.TextContent.Trim().Replace("¤", "")))).ToArray();

    /// <summary>
    /// Single throws unless exactly one tab has this exact text.
    /// </summary>
    static void Tab(Page page, string text) =>
        page.FindAll(".mud-tab").Single(t => t.TextContent.Trim() == text).Click();

    /// <summary>Opens the chart of the shown tab and checks it draws.</summary>
    static void OpenChart(Page page)
    {
        // Assumes the first toolbar button in the tab panels opens the chart.
        page.FindAll(".mud-tabs-panels .mud-table-toolbar button").First().Click();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".mud-dialog .mud-chart")), Wait);
        page.Find(".mud-dialog .mud-button-close").Click();
        // Waiting for the dialog to close keeps the next tab click from landing behind it.
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".mud-dialog")), Wait);
    }

    static async Task PickDate(Page page, DateTime date)
    {
        var picker = page.FindComponent<MudDatePicker>();
        // Sets the date, then signals that the picker has closed, as a user's pick would.
        await page.InvokeAsync(() => picker.Instance.DateChanged.InvokeAsync(date));
        await page.InvokeAsync(() => picker.Instance.PickerClosed.InvokeAsync());
    }
}
