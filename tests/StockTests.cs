/*
 * Tests for the stock pages drive the rendered shell through bUnit, while they seed and read the
 * server database directly through Server.Data. The seeding helpers write products and stock rows
 * straight to the database, and LoadProductList fills the autocomplete's product list service from
 * the same data. The UI helpers pick a product, queue entry rows and re-render the inventory page
 * with new route values. Each test signs in, renders a page, waits for its asynchronous load, acts
 * on it, and then checks the markup as well as the stored rows or product quantities. One test
 * replaces the HttpClient registration with a client whose handler holds back one request, which
 * lets the test control the timing.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using BELVIRIA.Shared.Base.Shared;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;
using BELVIRIA.Tests.Harness;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using StockAdd = BELVIRIA.Shared.Pages.Stock.Add;
using StockIndex = BELVIRIA.Shared.Pages.Stock.Index;
using ListInventory = BELVIRIA.Shared.Pages.Product.ListInventory;

namespace BELVIRIA.Tests;

/// <summary>
/// Stock in/out entry, the stock journal, stock levels and the product card.
/// </summary>
public class StockTests : AppTest
{
    /// <summary>
    /// Upper bound for waits that depend on an HTTP round trip to the test server. Waits for purely
    /// local re-renders use the shorter default.
    /// </summary>
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>Two products in one category, with their stock levels.</summary>
    (int Shirt, int Coat) SeedProducts(decimal shirt = 0, decimal coat = 0) => Server.Data(db =>
    {
        // Both products share one category instance, so SaveChanges inserts a single category row
        // and links both products to it.
        var category = new Category { CategoryName = "上衣" };
        var s = new Product { Name = "衬衫", Category = category, Quantity = shirt };
        var c = new Product { Name = "外套", Category = category, Quantity = coat };
        db.AddRange(s, c);
        db.SaveChanges();
        // The ids are read after SaveChanges because the database assigns them on insert.
        return (s.Id, c.Id);
    });

    /// <summary>
    /// Reads the stored Quantity, which the tests compare with the seeded level plus the posted
    /// movements, e.g. 0 + 10 - 3 = 7 for the shirt in the batch test.
    /// </summary>
    decimal QuantityOf(int id) => Server.Data(db => db.Products.Single(p => p.Id == id).Quantity);

    /// <summary>
    /// Writes a journal row straight to the database with a chosen timestamp. Tests pass
    /// SeedProducts levels that already agree with these rows, e.g. 7 for +10 and -3.
    /// </summary>
    void SeedStock(int productId, decimal quantity, string remark, DateTime when) => Server.Data(db =>
    {
        // The fixed operator lets the journal search by operator match every seeded row.
        db.Stocks.Add(new Stock { ProductId = productId, Quantity = quantity, Remarks = remark, Oprator = "老王", Timestamp = when });
        return db.SaveChanges();
    });

    /// <summary>
    /// The products the autocomplete offers, as `GET evtano/product` answers them (the product
    /// endpoints are the products issue's).
    /// </summary>
    void LoadProductList() =>
        ((ProductListsService)Services.GetRequiredService<IProductLists>()).Products =
            Server.Data(db => db.Products.AsNoTracking().Include(p => p.Category).ToList());

    /// <summary>
    /// Types the name into the autocomplete, waits for a matching item in the open popover, clicks
    /// it, and waits until the input shows the chosen name.
    /// </summary>
    static void PickProduct(IRenderedComponent<MainLayout> page, string name)
    {
        page.Find(".mud-autocomplete input").Focus();
        // Sending an empty input before the name makes each call a fresh text change, even when
        // the previous pick had the same name.
        page.Find(".mud-autocomplete input").Input("");
        page.Find(".mud-autocomplete input").Input(name);
        // The list fills asynchronously, so the click waits until an item containing the name
        // appears in the open popover.
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(".mud-popover-open .mud-list-item"), i => i.TextContent.Contains(name)), Wait);
        page.FindAll(".mud-popover-open .mud-list-item").First(i => i.TextContent.Contains(name)).Click();
        page.WaitForAssertion(() => Assert.Equal(name, page.Find(".mud-autocomplete input").GetAttribute("value")));
    }

    /// <summary>
    /// Fills one entry row (product, quantity, remark) and submits the form. As the batch test
    /// shows, a submit only adds the row to the page's pending batch and stores nothing.
    /// </summary>
    static void Queue(IRenderedComponent<MainLayout> page, string product, string quantity, string remark)
    {
        PickProduct(page, product);
        page.Find("input[type=number]").Change(quantity);
        page.Find("textarea").Change(remark);
        page.Find("form").Submit();
    }

    /// <summary>The router giving the page already shown the values of another address.</summary>
    static void Reroute(IRenderedComponent<MainLayout> page, params (string Name, object? Value)[] parameters) =>
        page.Render(p => p.Add(l => l.Body, b =>
        {
            // Re-renders MainLayout's Body with ListInventory at the same position. Blazor
            // therefore keeps the existing component and passes it the new parameters, as routing
            // to another address of the same page does.
            b.OpenComponent<ListInventory>(0);
            foreach (var (name, value) in parameters)
                b.AddComponentParameter(1, name, value);
            b.CloseComponent();
        }));

    /// <summary>
    /// Reads the range the journal's date range picker holds. The null-forgiving operator assumes
    /// the page has set a range.
    /// </summary>
    static MudBlazor.DateRange Picker(IRenderedComponent<MainLayout> page) =>
        page.FindComponent<MudBlazor.MudDateRangePicker>().Instance.DateRange!;

    /// <summary>
    /// Picks the in or out toggle by its label. The chosen direction applies to every row queued
    /// after it.
    /// </summary>
    static void ToggleIn(IRenderedComponent<MainLayout> page, bool isIn) =>
        page.FindAll(".mud-toggle-item").First(b => b.TextContent.Contains(isIn ? "入库" : "出库")).Click();

    [Fact]
    public async Task StockInAndOutArePostedAsOneBatch()
    {
        await SignInAsync();
        var (shirt, coat) = SeedProducts();
        LoadProductList();
        var page = RenderPage<StockAdd>();
        page.WaitForElement(".mud-autocomplete input", Wait);

        // Two inward rows are queued, then the toggle switches and one outward row follows.
        ToggleIn(page, true);
        Queue(page, "衬衫", "10", "进货");
        // Inward rows show as success-style alerts and outward rows as info-style alerts, so each
        // direction is counted by its own class.
        page.WaitForAssertion(() => Assert.Single(page.FindAll("form .mud-alert-outlined-success")), Wait);
        Queue(page, "外套", "5", "进货");
        ToggleIn(page, false);
        Queue(page, "衬衫", "3", "发货");
        page.WaitForAssertion(() => Assert.Single(page.FindAll("form .mud-alert-outlined-info")), Wait);
        // Queued rows stay on the page only; no stock row exists before the update button is
        // pressed.
        Assert.Equal(0, Server.Data(db => db.Stocks.Count()));

        page.FindAll("button").First(b => b.TextContent.Contains("更新库存")).Click();
        page.WaitForAssertion(() => Assert.Contains("更新库存成功", page.Markup), Wait);
        // A successful post clears the pending alerts from the form.
        page.WaitForAssertion(() => Assert.Empty(page.FindAll("form .mud-alert-outlined-success, form .mud-alert-outlined-info")), Wait);
        var rows = Server.Data(db => db.Stocks.AsNoTracking().OrderBy(s => s.Id).ToList());
        // Outward quantities are stored negative, so 3 out becomes -3. The product level is the
        // signed sum: shirt 0 + 10 - 3 = 7, coat 0 + 5 = 5.
        Assert.Equal(new decimal?[] { 10, 5, -3 }, rows.Select(r => r.Quantity));
        Assert.Equal(new[] { "进货", "进货", "发货" }, rows.Select(r => r.Remarks));
        // Rows carry the signed-in user as operator, not the "SYS" value.
        Assert.All(rows, r => Assert.NotEqual("SYS", r.Oprator));
        Assert.Equal(7, QuantityOf(shirt));
        Assert.Equal(5, QuantityOf(coat));
    }

    [Fact]
    public async Task ARowNeedsAProductAndANonZeroQuantity()
    {
        await SignInAsync();
        SeedProducts();
        LoadProductList();
        var page = RenderPage<StockAdd>();
        page.WaitForElement(".mud-autocomplete input", Wait);

        // Submitting without a product shows the product-required message.
        page.Find("input[type=number]").Change("4");
        page.Find("form").Submit();
        page.WaitForAssertion(() => Assert.Contains("产品不能为空。", page.Markup));

        PickProduct(page, "衬衫");
        // A zero quantity with a product picked queues nothing, so no alert appears.
        page.Find("input[type=number]").Change("0");
        page.Find("form").Submit();
        Assert.Empty(page.FindAll("form .mud-alert-outlined-info, form .mud-alert-outlined-success"));
        // With no pending row, the markup has no paragraph ending in the update label.
        Assert.DoesNotContain("更新库存</p>", page.Markup);
    }

    [Fact]
    public async Task JournalShowsTheMonthSearchesAndTotals()
    {
        await SignInAsync();
        var (shirt, coat) = SeedProducts(7, 5);
        var today = DateTime.Today;
        // First day of the current month: on the 17th, AddDays(1 - 17) goes back 16 days.
        var start = today.AddDays(1 - today.Day);
        SeedStock(shirt, 10, "进货", start.AddHours(9));
        // 23:59 today must still fall inside the default range, so its end covers all of the last
        // day.
        SeedStock(shirt, -3, "发货", today.AddHours(23).AddMinutes(59));
        SeedStock(coat, 5, "补货", today.AddHours(8));
        // This row lies before the month start, so only the other three rows are listed.
        SeedStock(coat, 100, "去年", start.AddYears(-1));

        var page = RenderPage<StockIndex>();
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("tbody tr").Count), Wait);
        // The footer total of the listed rows is 10 - 3 + 5 = 12.
        Assert.Contains("12", page.Find("tfoot").TextContent);
        Assert.Equal(start, Picker(page).Start);

        // Product name, remark, operator; each answer differs from the one before.
        page.Find(".mud-toolbar input").Change("衬衫");
        // Searching the product name leaves the shirt's two rows, totalling 10 - 3 = 7.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count), Wait);
        Assert.Contains("7", page.Find("tfoot").TextContent);
        // Only the remark 发货 contains this text, so one row remains.
        page.Find(".mud-toolbar input").Change("发");
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")), Wait);
        // The operator search matches all three rows in range.
        page.Find(".mud-toolbar input").Change("老王");
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("tbody tr").Count), Wait);
    }

    /// <summary>Holds the journal's request without search text until released, as a slow answer.</summary>
    sealed class Hold(Task released) : DelegatingHandler
    {
        /// <summary>
        /// Set before blocking, so the test can wait until the page's first load is in flight.
        /// </summary>
        public bool Entered;
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
        {
            // Only journal queries whose search value is empty are held. A query carrying search
            // text passes straight through.
            if (request.RequestUri!.AbsolutePath.EndsWith("stock/where") && request.RequestUri.Query.EndsWith("search="))
            {
                Entered = true;
                // WaitAsync(token) lets cancellation end the wait instead of blocking forever.
                await released.WaitAsync(token);
            }
            // Once released, the request continues down the handler chain to the server.
            return await base.SendAsync(request, token);
        }
    }

    [Fact]
    public async Task JournalSearchTypedWhileTheListLoadsIsApplied()
    {
        await SignInAsync();
        var (shirt, coat) = SeedProducts(10, 5);
        SeedStock(shirt, 10, "进货", DateTime.Today);
        SeedStock(coat, 5, "补货", DateTime.Today);
        var released = new TaskCompletionSource();
        var hold = new Hold(released.Task);
        // Reuses the lifetime of the last HttpClient registration. The descriptor added after it
        // then resolves in its place with the same scope.
        var lifetime = Services.Last(d => d.ServiceType == typeof(HttpClient)).Lifetime;
        // The chain runs through Hold, then DocsHandler, to the in-memory server at a fixed base
        // address.
        Services.Add(new ServiceDescriptor(typeof(HttpClient), _ => Server.CreateDefaultClient(new Uri("http://localhost/"), hold, new Harness.DocsHandler()), lifetime));

        var page = RenderPage<StockIndex>();
        page.WaitForElement(".mud-toolbar input", Wait);
        // Waits until the unfiltered first load is blocked in Hold.
        page.WaitForAssertion(() => Assert.True(hold.Entered), Wait);
        // The search is typed while that load is still pending.
        page.Find(".mud-toolbar input").Change("衬衫");
        released.SetResult();
        // A single row shows that the typed search wins over the late unfiltered answer.
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")), Wait);
        Assert.Contains("衬衫", page.Find("tbody").TextContent);
    }

    [Fact]
    public async Task JournalOfOneProductAndARangeFromTheAddress()
    {
        await SignInAsync();
        var (shirt, coat) = SeedProducts(105, 5);
        // 18:00 on the range's end date is still listed, so the end date covers the whole day.
        SeedStock(shirt, 100, "去年", new DateTime(2024, 3, 31, 18, 0, 0));
        // The evening before the start date is excluded.
        SeedStock(shirt, 5, "前一天", new DateTime(2024, 2, 29, 18, 0, 0));
        // This row is inside the range but belongs to another product, so it is excluded.
        SeedStock(coat, 5, "外套", new DateTime(2024, 3, 1));

        // Navigating first keeps the address consistent with the route values passed below.
        Nav.NavigateTo($"stock/{shirt}/2024-03-01/2024-03-31");
        // The route values id, dt1 and dt2 select the product and the range, which the picker then
        // shows.
        var page = RenderPage<StockIndex>(("id", shirt), ("dt1", (DateTime?)new DateTime(2024, 3, 1)), ("dt2", (DateTime?)new DateTime(2024, 3, 31)));
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")), Wait);
        Assert.Contains("去年", page.Find("tbody").TextContent);
        Assert.Equal(new DateTime(2024, 3, 1), Picker(page).Start);
        Assert.Equal(new DateTime(2024, 3, 31), Picker(page).End);
    }

    [Fact]
    public async Task DeletingAMovementReversesItsEffect()
    {
        await SignInAsync();
        var (shirt, _) = SeedProducts(7);
        // The seeded level 7 equals 10 - 3.
        SeedStock(shirt, 10, "进货", DateTime.Now.AddMinutes(-2));
        SeedStock(shirt, -3, "发货", DateTime.Now.AddMinutes(-1));

        var page = RenderPage<StockIndex>();
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count), Wait);
        // Clicks the delete button of the outward row, then confirms it in the dialog.
        page.FindAll("tbody tr").Single(r => r.TextContent.Contains("发货")).QuerySelector("button")!.Click();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".mud-dialog button")));
        page.FindAll(".mud-dialog button").First(b => b.TextContent.Contains("删除")).Click();

        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")), Wait);
        // Removing the -3 row puts the level back to 10, both in the footer and in the stored
        // product.
        Assert.Contains("10", page.Find("tfoot").TextContent);
        Assert.Equal(10, QuantityOf(shirt));
        Assert.Equal(1, Server.Data(db => db.Stocks.Count()));

        // Deleting an id with no row answers with a no-rows-updated message.
        var reply = await Client.DeleteAsync("evtano/stock/999");
        Assert.Contains("没有数据被更新", await reply.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task PieceWorkAddsToTheStockAndItsDeleteTakesItBack()
    {
        await SignInAsync();
        var (shirt, _) = SeedProducts(2);
        Server.Data(db => { db.Staffs.Add(new Staff { Name = "张三", GroupId = 1 }); return db.SaveChanges(); });
        // Trades the sign-in ticket held in storage for a bearer token, so the direct client calls
        // are authorized.
        var token = await Client.GetStringAsync($"api/loginstatus?ticket={Storage.Items["secure:ticket"]}");
        Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        // Five pieces raise the level from 2 to 7.
        await Client.PostAsJsonAsync("evtano/piece/create", new Piece { ProductId = shirt, Quantity = 5, StaffName = "张三", Price = 1 });
        Assert.Equal(7, QuantityOf(shirt));
        // Deleting the piece takes the five back off, giving 2.
        await Client.DeleteAsync($"evtano/piece/{Server.Data(db => db.Pieces.Single().Id)}");
        Assert.Equal(2, QuantityOf(shirt));
    }

    [Fact]
    public async Task StockLevelsHideZeroStockUntilToggled()
    {
        await SignInAsync();
        // The coat has zero stock.
        SeedProducts(7, 0);
        Server.Data(db =>
        {
            // A marked product in a second category, with 3 in stock.
            db.Products.Add(new Product { Name = "长裤", Category = new Category { CategoryName = "裤子" }, Quantity = 3, IsMarked = true });
            return db.SaveChanges();
        });

        // With both flags false, the zero-stock coat is hidden: two rows remain, totalling 7 + 3 =
        // 10.
        var page = RenderPage<ListInventory>(("IsMarked", false), ("Is0Kuchun", false));
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count), Wait);
        Assert.DoesNotContain("外套", page.Find("tbody").TextContent);
        Assert.Contains("10", page.Find("tfoot").TextContent);
        var zero = page.FindAll(".mud-checkbox").Single(c => c.TextContent.Contains("0库存"));
        // The chip beside the zero-stock checkbox counts the one hidden product.
        Assert.Contains("1", zero.QuerySelector(".mud-chip")!.TextContent);
        zero.QuerySelector("input")!.Change(true);
        // Checking the box only navigates to the address carrying the flag. The list changes after
        // the router passes the new value, which Reroute stands in for.
        page.WaitForAssertion(() => Assert.EndsWith("/inventory/list/False/True/?s=", Nav.Uri), Wait);

        Reroute(page, ("IsMarked", false), ("Is0Kuchun", true));
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("tbody tr").Count), Wait);
        Assert.Contains("外套", page.Find("tbody").TextContent);
        // The second bool checkbox follows the Is0Kuchun parameter.
        Assert.True(page.FindComponents<MudBlazor.MudCheckBox<bool>>()[1].Instance.Value);
    }

    [Fact]
    public async Task StockLevelsFilterByMarkAndCategory()
    {
        await SignInAsync();
        SeedProducts(7, 5);
        var trousers = Server.Data(db =>
        {
            var c = new Category { CategoryName = "裤子" };
            db.Products.Add(new Product { Name = "长裤", Category = c, Quantity = 3, IsMarked = true });
            db.SaveChanges();
            return c.Id;
        });

        // IsMarked true lists only the marked product and checks the first checkbox.
        var page = RenderPage<ListInventory>(("IsMarked", true), ("Is0Kuchun", false));
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")), Wait);
        Assert.Contains("长裤", page.Find("tbody").TextContent);
        Assert.True(page.FindComponents<MudBlazor.MudCheckBox<bool>>()[0].Instance.Value);

        // The category filter takes the id as a string.
        Reroute(page, ("IsMarked", false), ("Is0Kuchun", false), ("Category", trousers.ToString()));
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr")), Wait);
        Assert.Contains("长裤", page.Find("tbody").TextContent);

        page.Find("input[placeholder='查找']").Change("长裤");
        // The address is unescaped before comparison because the search text is percent-encoded in
        // it.
        page.WaitForAssertion(() => Assert.EndsWith("?s=长裤", Uri.UnescapeDataString(Nav.Uri)), Wait);
        // Clearing the search loads the whole list again.
        page.Find("input[placeholder='查找']").Change("");
        page.WaitForAssertion(() => Assert.EndsWith("?s=", Nav.Uri), Wait);
    }

    [Fact]
    public async Task ProductCardShowsItsMovementsAndPieceWork()
    {
        await SignInAsync();
        var (shirt, coat) = SeedProducts(7, 5);
        // A movement 40 days old is still shown, so the card's journal is not limited to the
        // current month.
        SeedStock(shirt, 10, "进货", DateTime.Now.AddDays(-40));
        SeedStock(shirt, -3, "发货", DateTime.Now);
        SeedStock(coat, 5, "外套进货", DateTime.Now);
        Server.Data(db =>
        {
            db.Pieces.Add(new Piece { ProductId = shirt, Quantity = 4, Price = 1.5m, StaffName = "张三", Group = "单算" });
            return db.SaveChanges();
        });

        var page = RenderPage<ListInventory>(("id", shirt));
        page.WaitForAssertion(() => Assert.Contains("衬衫 出入库流水", page.Markup), Wait);
        page.WaitForAssertion(() => Assert.Equal(4, page.FindAll("tbody tr").Count), Wait);
        var text = page.Find(".mud-expansion-panels").TextContent;
        Assert.Contains("衬衫 计件流水", text);
        Assert.Contains("进货", text);
        Assert.Contains("发货", text);
        Assert.Contains("张三", text);
        // Movements of other products stay off the card.
        Assert.DoesNotContain("外套进货", text);
    }
}
