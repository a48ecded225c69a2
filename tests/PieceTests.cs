using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;
using BELVIRIA.Tests.Harness;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Add = BELVIRIA.Shared.Pages.Piece.Add;
using DayIndex = BELVIRIA.Shared.Pages.Piece.Index;
using Page = Bunit.IRenderedComponent<BELVIRIA.Shared.Base.Shared.MainLayout>;

namespace BELVIRIA.Tests;

/// <summary>
/// Piece work: recording an entry (prices, overtime, groups, masters, the remembered last entry,
/// refusals), the day's entries with their sums, and deleting an entry.
/// </summary>
public class PieceTests : AppTest
{
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
    /// <summary>
    /// A fixed day so the addresses can be asserted, e.g. piece/2025-03-05/Alice.
    /// </summary>
    static readonly DateTime Day = new(2025, 3, 5);
    /// <summary>
    /// Element id of the per-product sums table on the day page.
    /// </summary>
    const string SumsTable = "BELVIRIA_Shared_Models_Models_ProductSl";
    // The sign-in stand-in keeps its codes for all servers of the process: a number of this
    // class's own keeps classes running side by side from taking each other's code.
    const string Phone = "13900000901";

    [Fact]
    public async Task RecordAnEntryAtOvertimeForAGroupWithAMaster()
    {
        await SeedAsync(shifu: true);
        var page = RenderPage<Add>(("staffName", "Alice,Bob"));
        page.WaitForAssertion(() => Assert.Equal("A组", Chips(page)), Wait);

        PickProduct(page, "P1");
        page.FindComponent<MudNumericField<decimal?>>().Find("input").Change("3");
        // The master select is shown only because the seed set IsShifu. Items read as "ID-Name".
        Choose(page, "师傅", "2-Bob");
        // 19:00 is past the 18:00 overtime start the theory below relies on.
        await SetTime(page, new TimeSpan(19, 0, 0));
        page.WaitForAssertion(() => Assert.Equal("加班 A组", Chips(page)), Wait);
        // The date is set after the time. The saved DateTime is Day combined with 19:00.
        await page.InvokeAsync(() => page.FindComponent<MudDatePicker>().Instance.DateChanged.InvokeAsync(Day));
        // 2.00 + 0.30 = 2.30 for the worker, and 1.00 + 0.30 = 1.30 for the master.
        Assert.Equal(2.30M, Field(page, "单价"));
        Assert.Equal(1.30M, Field(page, "师傅单价"));

        page.Find("form").Submit();
        // After saving, the page goes to that day's list for the recorded staff member.
        page.WaitForAssertion(() => Assert.EndsWith("/piece/2025-03-05/Alice", Nav.Uri), Wait);
        var saved = Server.Data(db => db.Pieces.Single());
        Assert.Equal((1, "Alice", "Bob", "A组", 3M, 2.30M, 1.30M), (saved.StaffID, saved.StaffName, saved.StaffName2, saved.Group, saved.Quantity, saved.Price, saved.Price2));
        Assert.Equal(Day.AddHours(19), saved.DateTime);
        // The operator is filled in from the signed-in user.
        Assert.False(string.IsNullOrEmpty(saved.Oprator));

        // Next time, the last entry of this staff member is offered again.
        await DisposeComponentsAsync();
        var again = RenderPage<Add>(("staffName", "Alice"));
        again.WaitForAssertion(() => Assert.Equal("P1", again.FindComponent<MudAutocomplete<Product>>().Find("input").GetAttribute("value")), Wait);
        Assert.Equal("Bob", again.FindComponents<MudSelect<string>>().Single(s => s.Instance.Label == "师傅").Instance.Value);
    }

    [Theory]
    [InlineData(true, Settings.OverTimePlanOptions.add, 17, 59, "2.00")]
    [InlineData(true, Settings.OverTimePlanOptions.add, 18, 0, "2.30")]
    [InlineData(true, Settings.OverTimePlanOptions.percent, 18, 0, "3.00")]
    [InlineData(false, Settings.OverTimePlanOptions.add, 19, 0, "2.00")]
    public async Task PriceIsRaisedFromTheOvertimeStartOn(bool useOvertime, Settings.OverTimePlanOptions plan, int hour, int minute, string price)
    {
        // The add plan raises by 0.30; the percent plan by 50%, so 2.00 × 1.5 = 3.00.
        await SeedAsync(useOvertime, plan, plan == Settings.OverTimePlanOptions.add ? 0.30M : 0.5M);
        var page = RenderPage<Add>(("staffName", "Alice"));
        page.WaitForAssertion(() => Assert.Equal("A组", Chips(page)), Wait);
        PickProduct(page, "P1");
        await SetTime(page, new TimeSpan(hour, minute, 0));
        Assert.Equal(decimal.Parse(price), Field(page, "单价"));
        // The overtime chip shows exactly when the price was raised.
        Assert.Equal(price != "2.00", Chips(page).StartsWith("加班"));
    }

    [Fact]
    public async Task CountedAloneTakesTheCategoryPriceAndDropsTheGroupChip()
    {
        await SeedAsync();
        var page = RenderPage<Add>(("staffName", "Alice"));
        page.WaitForAssertion(() => Assert.Equal("A组", Chips(page)), Wait);
        PickProduct(page, "P2");
        await SetTime(page, new TimeSpan(10, 0, 0));
        // Counting alone removes the group chip and is saved as the group "单算". P2 has no price of
        // its own, so it takes 1.50 from its category.
        Choose(page, "分组", "单算");
        page.WaitForAssertion(() => Assert.Equal("", Chips(page)), Wait);
        Assert.Equal(1.50M, Field(page, "单价"));
        page.FindComponent<MudNumericField<decimal?>>().Find("input").Change("2");
        page.Find("form").Submit();
        page.WaitForAssertion(() => Assert.Equal("单算", Server.Data(db => db.Pieces.Single().Group)), Wait);
    }

    [Fact]
    public async Task MissingNameZeroQuantityAndMissingProductAreRefused()
    {
        await SeedAsync();
        var page = RenderPage<Add>();
        page.WaitForAssertion(() => Assert.Contains("产品/工序", page.Markup), Wait);
        // No staffName was passed, so the name is empty as well as the quantity being zero.
        page.FindComponent<MudNumericField<decimal?>>().Find("input").Change("0");
        page.Find("form").Submit();
        page.WaitForAssertion(() => Assert.Contains("姓名不能为空。", page.Markup), Wait);
        Assert.Contains("数量必须大于0", page.Markup);

        Choose(page, "员工", "1-Alice");
        page.FindComponent<MudNumericField<decimal?>>().Find("input").Change("3");
        page.Find("form").Submit();
        page.WaitForAssertion(() => Assert.Contains("请选择一个产品。", page.Markup), Wait);
        // Nothing saved and no navigation: the address is still the root.
        Assert.Equal(0, Server.Data(db => db.Pieces.Count()));
        Assert.EndsWith("/", Nav.Uri);
    }

    [Fact]
    public async Task DaysEntriesOfChosenStaffWithSumsPerProduct()
    {
        await SeedAsync();
        SeedEntries();
        // The picker changes the address, so it starts at the day's address for the later EndsWith
        // check.
        Nav.NavigateTo("piece/2025-03-05/Alice");
        var page = RenderPage<DayIndex>(("dt", (DateTime?)Day), ("name", "Alice"));
        // Alice has two entries on Day. Her next-day entry is left out.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("td[data-label=单价]").Count), Wait);
        Assert.Contains("1 个员工被选中", page.Markup);
        var sums = page.FindAll($"#{SumsTable} tbody tr").Select(r => r.TextContent).ToList();
        Assert.Equal(2, sums.Count);
        // Alice's total for the day: 3 × 2.00 + 2 × 1.50 = 9.00.
        Assert.Contains("9.00", page.FindAll("tfoot").Last().TextContent);
        Assert.NotEmpty(page.FindAll("a[href='piece/P1/2025-03-05/Alice']"));

        // Ticking one more staff member in the picker puts both in the address.
        page.Find(".mud-toolbar .mud-select .mud-input-control").MouseDown();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".mud-popover-open .mud-list-item")), Wait);
        page.FindAll(".mud-popover-open .mud-list-item").First(i => i.TextContent.Trim() == "2-Bob").Click();
        page.WaitForAssertion(() => Assert.EndsWith("/piece/2025-03-05/Alice,Bob", Nav.Uri), Wait);

        // The link of one product: its entries for the chosen staff.
        await DisposeComponentsAsync();
        var product = RenderPage<DayIndex>(("searchString", "P1"), ("dt", (DateTime?)Day), ("name", "Alice,Bob"));
        // Ordered because row order is not asserted. Both staff have a P1 entry on Day.
        product.WaitForAssertion(() => Assert.Equal(["Alice", "Bob"], product.FindAll("td[data-label=姓名]").Select(t => t.TextContent).Order()), Wait);
    }

    [Fact]
    public async Task DeletingAnEntryRemovesItFromTheListAndTheSums()
    {
        await SeedAsync();
        SeedEntries();
        var page = RenderPage<DayIndex>(("dt", (DateTime?)Day), ("name", "Bob"));
        // Bob has a single entry on Day.
        page.WaitForAssertion(() => Assert.Single(page.FindAll("td[data-label=操作] button")), Wait);
        page.Find("td[data-label=操作] button").Click();
        page.WaitForElement(".mud-dialog", Wait);
        page.FindAll(".mud-dialog button").Single(b => b.TextContent.Contains("删除")).Click();
        page.WaitForAssertion(() => Assert.Empty(page.FindAll("td[data-label=操作]")), Wait);
        Assert.DoesNotContain(Server.Data(db => db.Pieces.ToList()), p => p.StaffName == "Bob");
        // The other three of the four seeded entries stay.
        Assert.Equal(3, Server.Data(db => db.Pieces.Count()));
        Assert.Contains("已经被删除", page.Markup);
    }

    [Fact]
    public async Task ServerRefusesUnknownStaffAndKeepsPricesAsSent()
    {
        await SeedAsync();
        var http = Services.GetRequiredService<IHttpClient>();
        await http.LoginFromTicket();
        var p1 = Server.Data(db => db.Products.Single(p => p.Name == "P1").Id);
        // An unknown staff name is refused, and the message names it.
        var err = await http.PostAsync("evtano/piece/create", new Piece { ProductId = p1, Quantity = 1, StaffName = "Nobody" });
        Assert.Contains("Nobody", err!.ErrMsg);
        // The server takes the StaffID from the name, so 99 is sent and 2 is saved. The price is
        // kept as sent rather than taken from the product.
        err = await http.PostAsync("evtano/piece/create", new Piece { ProductId = p1, Quantity = 1, StaffName = "Bob", StaffID = 99, Price = 7.77M, Group = "" });
        Assert.True(err!.IsSuccess);
        var saved = Server.Data(db => db.Pieces.Single());
        Assert.Equal((2, 7.77M), (saved.StaffID, saved.Price));
        // Deleting an id that does not exist answers with NodataString.
        Assert.Equal(Shared.Models.Statics.MySettings.NodataString, (await http.DeleteAsync("evtano/piece/999"))!.ErrMsg);
    }

    /// <summary>Workshop data: group A组, Alice and Bob in it, P1 at 2.00/1.00 and P2 at the category price.</summary>
    async Task SeedAsync(bool overtime = true, Settings.OverTimePlanOptions plan = Settings.OverTimePlanOptions.add, decimal raise = 0.30M, bool shifu = false)
    {
        Server.Data(db =>
        {
            // Settings row 1 must already exist; the seed only changes it.
            var s = db.Settings.Find(1)!;
            (s.IsUseOverTime, s.Overtimeplan, s.OverTimePlanNum, s.IsShifu) = (overtime, plan, raise, shifu);
            // Fixed ids so the staff's GroupId and the "1-Alice" / "2-Bob" labels line up.
            db.Groups.Add(new Group { Id = 2, Name = "A组" });
            db.Staffs.AddRange(new Staff { StaffID = 1, Name = "Alice", GroupId = 2 }, new Staff { StaffID = 2, Name = "Bob", GroupId = 2, IsTechnical = true });
            var cloth = new Category { CategoryName = "布" };
            var trousers = new Category { CategoryName = "裤", Parent = cloth, CategoryPrice = 1.5M, CategoryPrice2 = 0.5M };
            // P1 has its own prices in the root category. P2 in the child 裤 has none, so it falls
            // back to 1.5 / 0.5.
            db.AddRange(new Product { Name = "P1", Price = 2M, Price2 = 1M, Category = cloth }, new Product { Name = "P2", Category = trousers });
            return db.SaveChanges();
        });
        await SignInAsync(Phone);
        // Staff, groups and products are served by the endpoints of other areas; the form reads
        // them through the client's caches, filled here from the seeded rows.
        var http = Services.GetRequiredService<IHttpClient>();
        http.SetMemoryCache<IList<Staff>>(Server.Data(db => db.Staffs.Include(s => s.Group).ToList()), "evtano/staff");
        http.SetMemoryCache<IList<Group>>(Server.Data(db => db.Groups.ToList()), "evtano/group");
        ((ProductListsService)Services.GetRequiredService<IProductLists>()).Products =
            Server.Data(db => db.Products.Include(p => p.Category).ThenInclude(c => c!.Parent).ToList());
    }

    /// <summary>On Day: Alice P1×3 and P2×2, Bob P1×4; on the next day Alice P1×1.</summary>
    void SeedEntries() => Server.Data(db =>
    {
        var (p1, p2) = (db.Products.Single(p => p.Name == "P1").Id, db.Products.Single(p => p.Name == "P2").Id);
        db.Pieces.AddRange(
            new Piece { StaffName = "Alice", StaffID = 1, ProductId = p1, Quantity = 3, Price = 2M, Group = "A组", DateTime = Day.AddHours(9) },
            new Piece { StaffName = "Alice", StaffID = 1, ProductId = p2, Quantity = 2, Price = 1.5M, Group = "A组", DateTime = Day.AddHours(10) },
            new Piece { StaffName = "Bob", StaffID = 2, ProductId = p1, Quantity = 4, Price = 2M, Group = "A组", DateTime = Day.AddHours(11) },
            new Piece { StaffName = "Alice", StaffID = 1, ProductId = p1, Quantity = 1, Price = 2M, Group = "A组", DateTime = Day.AddDays(1) });
        return db.SaveChanges();
    });

    /// <summary>The chips above the form (overtime, group), in order.</summary>
    static string Chips(Page page) => string.Join(" ", page.FindAll(".mud-main-content > div > .mud-chip-container .mud-chip").Select(c => c.TextContent));

    /// <summary>
    /// Reads the input's value attribute. Throws unless exactly one control has this label.
    /// </summary>
    static decimal Field(Page page, string label) => decimal.Parse(
        page.FindAll(".mud-input-control").Single(c => c.QuerySelector("label")?.TextContent == label).QuerySelector("input")!.GetAttribute("value")!);

    static void PickProduct(Page page, string name)
    {
        // Typing opens the suggestions. Waiting for them to close makes sure the click took effect
        // before the test goes on.
        page.FindComponent<MudAutocomplete<Product>>().Find("input").Input(name);
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".mud-popover-open .mud-list-item")), Wait);
        page.FindAll(".mud-popover-open .mud-list-item").First(i => i.TextContent.Contains(name)).Click();
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".mud-popover-open .mud-list-item")), Wait);
    }

    /// <summary>Opens the select with this label and clicks the item with this text.</summary>
    static void Choose(Page page, string label, string item)
    {
        // MudSelect opens on mouse-down, not on click.
        page.FindAll(".mud-select .mud-input-control").Single(c => c.QuerySelector("label")?.TextContent == label).MouseDown();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".mud-popover-open .mud-list-item")), Wait);
        page.FindAll(".mud-popover-open .mud-list-item").First(i => i.TextContent.Trim() == item).Click();
    }

    /// <summary>Picks a time the way the time picker reports it: the new time, then closing.</summary>
    static async Task SetTime(Page page, TimeSpan time)
    {
        var picker = page.FindComponent<MudTimePicker>();
        await page.InvokeAsync(() => picker.Instance.TimeChanged.InvokeAsync(time));
        await page.InvokeAsync(() => picker.Instance.PickerClosed.InvokeAsync());
    }
}
