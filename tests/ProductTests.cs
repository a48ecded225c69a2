/*
 * Drives the product pages end to end in bUnit against the in-process server. Each test signs in,
 * seeds categories and products straight into the server's database through Server.Data, renders a
 * page inside the main layout and works its inputs. It then checks both the rendered markup and
 * the stored rows. OpenList navigates and then waits until rows appear and loading has ended, so
 * no assertion runs against a half-loaded table. Image uploads go through the registered
 * HttpClient factory into the server's handler and are awaited through UploadManager, and
 * AssertSharedList polls the IProductLists list that other pages read.
 */
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Statics;
using BELVIRIA.Shared.Pages.Category;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Tests.Harness;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using MudBlazor;
using MudBlazor.Services;
using Pages = BELVIRIA.Shared.Pages.Product;
using Product = BELVIRIA.Shared.Models.DB.Product;

namespace BELVIRIA.Tests;

/// <summary>
/// Products: the list and its filters, add with an image, edit, delete, the full-size image.
/// </summary>
public class ProductTests : AppTest
{
    /// <summary>
    /// Thumbnail stored on the seeded marked product: the seeded ImageUrl plus a processing suffix.
    /// The list test finds the img by this exact src, and the dialog test expects the address
    /// without the suffix.
    /// </summary>
    const string Thumb = "http://localhost/storage/13800000001/red.png?imageMogr2/thumbnail/!5p";

    public ProductTests()
    {
        // The image PUT goes through the client factory; here it reaches the stub in process.
        Services.AddHttpClient(Options.DefaultName).ConfigurePrimaryHttpMessageHandler(() => Server.Server.CreateHandler());
        // Gives MudBlazor's resize listener a fixed 1280 by 900 window, so the pages lay out at
        // desktop width.
        JSInterop.Setup<BrowserWindowSize>("mudResizeListener.getBrowserWindowSize").SetResult(new BrowserWindowSize { Width = 1280, Height = 900 });
    }

    /// <summary>上衣 (2.50) with its child 短袖, and 裤子 (3.00); 红色短袖 (marked, with an image),
    /// 蓝色裤子 (no price of its own) and 白色衬衫.</summary>
    int[] Seed() => Server.Data(db =>
    {
        // Only the two top-level categories carry a CategoryPrice. The child category has none,
        // and the product with no Price of its own shows its category's 3.00 in the list.
        var top = new Category { CategoryName = "上衣", CategoryPrice = 2.5m };
        var sleeve = new Category { CategoryName = "短袖", Parent = top };
        var trousers = new Category { CategoryName = "裤子", CategoryPrice = 3m };
        // Products point at categories as navigation objects, so this one SaveChanges inserts the
        // categories first and fills in the products' foreign keys.
        db.AddRange(top, sleeve, trousers,
            new Product { Name = "红色短袖", Category = sleeve, Price = 6.5m, IsMarked = true, Quantity = 7, Oprator = "王五",
                ImageUrl = "http://localhost/storage/13800000001/red.png", Thumbnail = Thumb, ImageName = "red.png" },
            new Product { Name = "蓝色裤子", Category = trousers },
            new Product { Name = "白色衬衫", Category = top, Price = 4m });
        db.SaveChanges();
        // Ids are read after SaveChanges, once the database has assigned them. Index 0 is the top
        // category, 1 is its child and 2 is the trousers category; the tests build category
        // filters and selections from these positions.
        return new[] { top.Id, sleeve.Id, trousers.Id };
    });

    /// <summary>
    /// Reads the row fresh from the server's database by exact name. It returns null when no row
    /// matches, which the delete test checks.
    /// </summary>
    Product? Stored(string name) => Server.Data(db => db.Products.FirstOrDefault(p => p.Name == name));

    /// <summary>
    /// Takes the trimmed text of the first link in each body row. A row without a link gives an
    /// empty string rather than being skipped, so the array length still equals the row count.
    /// </summary>
    static string[] Names(IRenderedComponent<Shared.Base.Shared.MainLayout> page) =>
        page.FindAll("tbody tr").Select(r => r.QuerySelector("td a")?.TextContent.Trim() ?? "").ToArray();

    /// <summary>
    /// RenderPage does not route, so the route values are passed as parameters next to the address,
    /// and callers keep them in step with the path. A search term travels only in the query string.
    /// </summary>
    async Task<IRenderedComponent<Shared.Base.Shared.MainLayout>> OpenList(string address, bool isMarked = false, string? category = null)
    {
        // Disposing the components first keeps a list rendered by an earlier call from reacting to
        // the navigation below.
        await DisposeComponentsAsync();
        Nav.NavigateTo(address);
        var page = RenderPage<Pages.List>(("IsMarked", isMarked), ("Category", category));
        // Waits up to five seconds for at least one product link and no loading indicator. An
        // empty result would time out here, so every caller must expect rows.
        page.WaitForAssertion(() =>
        {
            Assert.NotEmpty(page.FindAll("tbody tr td a"));
            Assert.Empty(page.FindAll(".mud-table-loading"));
        }, TimeSpan.FromSeconds(5));
        return page;
    }

    /// <summary>The shared product list other pages read has been refreshed.</summary>
    void AssertSharedList(Func<IEnumerable<Product>, bool> holds)
    {
        // The list may refresh after the page's own save has returned, so the condition is polled;
        // .Result blocks on each poll.
        var lists = Services.GetRequiredService<IProductLists>();
        Assert.True(WaitFor(() => holds(lists.GetProductsAsync().AsTask().Result!)));
    }

    /// <summary>
    /// Polls up to 50 times with 100 ms sleeps, about five seconds in all, then evaluates once more
    /// so the returned value is the final state. A condition that is already true is evaluated
    /// twice and returns at once.
    /// </summary>
    static bool WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 50 && !condition(); i++)
            Thread.Sleep(100);
        return condition();
    }

    [Fact]
    public async Task ListShowsTheCatalogueAndFiltersByTheAddress()
    {
        await SignInAsync();
        var cats = Seed();
        // Turning on IsShifu in the settings row makes the list show the master price column.
        Server.Data(db => db.Database.ExecuteSql($"UPDATE Settings SET IsShifu = 1"));
        // Only the trousers category gets a second price, so the product without prices of its own
        // shows both 3.00 and 1.25.
        Server.Data(db => db.Database.ExecuteSql($"UPDATE Categories SET CategoryPrice2 = 1.25 WHERE CategoryName = '裤子'"));

        var page = await OpenList("product/list/False");
        // Order() makes the comparison independent of the table's sort.
        Assert.Equal(new[] { "白色衬衫", "红色短袖", "蓝色裤子" }, Names(page).Order());
        var red = page.FindAll("tbody tr").Single(r => r.TextContent.Contains("红色短袖")).TextContent;
        Assert.Contains("上衣-短袖", red);
        Assert.Contains("6.50", red);
        Assert.Contains("王五", red);
        // No prices of its own: the category's, and the master price since settings say IsShifu.
        Assert.Contains("师傅单价", page.Markup);
        var blue = page.FindAll("tbody tr").Single(r => r.TextContent.Contains("蓝色裤子")).TextContent;
        Assert.Contains("3.00", blue);
        Assert.Contains("1.25", blue);
        // With the route flag False, the toolbar's marked checkbox starts unticked.
        Assert.False(page.Find(".mud-toolbar input[type=checkbox]").HasAttribute("checked"));

        // The marked filter leaves only the seeded product that has IsMarked set.
        page = await OpenList("product/list/True?s=", isMarked: true);
        Assert.Equal(new[] { "红色短袖" }, Names(page));
        Assert.True(page.Find(".mud-toolbar input[type=checkbox]").HasAttribute("checked"));

        // The search text in the query matches part of a product name.
        page = await OpenList("product/list/False?s=裤");
        Assert.Equal(new[] { "蓝色裤子" }, Names(page));

        // Category ids are joined with underscores. Picking the top category and the trousers
        // category returns the products placed directly in them; the marked product sits in the
        // child category and is left out.
        page = await OpenList($"product/list/False/{cats[0]}_{cats[2]}", category: $"{cats[0]}_{cats[2]}");
        Assert.Equal(new[] { "白色衬衫", "蓝色裤子" }, Names(page).Order());
    }

    [Fact]
    public async Task SearchMarkedAndCategoryChangeTheAddress()
    {
        await SignInAsync();
        var cats = Seed();
        var page = await OpenList("product/list/False");
        // Compares against the unescaped URI because the Chinese search text is percent-encoded in
        // Nav.Uri. It also waits for loading to end, so the next action starts from a settled
        // table.
        void Goes(string end) => page.WaitForAssertion(() =>
        {
            Assert.EndsWith(end, Uri.UnescapeDataString(Nav.Uri));
            Assert.Empty(page.FindAll(".mud-table-loading"));
        });

        // A search changes the address while keeping the False flag, and leaves an empty category
        // segment before the query.
        page.Find("input[placeholder='查找']").Change("裤");
        Goes("/product/list/False/?s=裤");
        // Clearing the search loads the whole list again.
        page.Find("input[placeholder='查找']").Change("");
        Goes("/product/list/False/?s=");

        // Ticking the marked box flips the route flag and keeps the empty search.
        page.Find(".mud-toolbar input[type=checkbox]").Change(true);
        Goes("/product/list/True/?s=");

        // The child and trousers categories are loaded as entities and handed to the tree's
        // SelectedChanged callback, the same path a user's selection takes. The address then
        // carries their ids joined by underscores, in the order the query returned them.
        var ticked = Server.Data(db => db.Categories.Where(c => c.Id == cats[1] || c.Id == cats[2]).ToList());
        var tree = page.FindComponent<ShowMudList>();
        await page.InvokeAsync(() => tree.Instance.SelectedChanged.InvokeAsync(ticked));
        Goes($"/product/list/True/{string.Join('_', ticked.Select(c => c.Id))}?s=");
    }

    [Fact]
    public async Task AddProductWithAnImageUploadsItAndShowsTheThumbnail()
    {
        await SignInAsync();
        var cats = Seed();
        // The shared list is loaded before the add, so the check after saving shows that it was
        // refreshed rather than loaded for the first time.
        var lists = Services.GetRequiredService<IProductLists>();
        await lists.GetProductsAsync();
        var page = RenderPage<Pages.Add>();
        page.WaitForElement("input[type=file]");

        var template = page.FindComponent<Pages.ProductUpdateTemplate>();
        template.Find("input").Input("黑色短袖");
        // The category select is set through its ValueChanged callback with the child category's
        // id.
        await page.InvokeAsync(() => template.FindComponent<MudSelect<int>>().Instance.ValueChanged.InvokeAsync(cats[1]));
        template.FindComponent<MudNumericField<decimal>>().Find("input").Change("5.5");
        template.Find("input[type=checkbox]").Change(true);
        // Bigger than the 512,000 bytes the picker once read, well under its 10 MB limit.
        var image = new byte[600_000];
        Random.Shared.NextBytes(image);
        // The second floating button opens the picture picker.
        page.FindAll("button.mud-fab")[1].Click();
        // The same file name as 红色短袖's picture, as phones and browsers often give.
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(image, "red.png", contentType: "image/png"));
        // Waiting for the file name to appear means the picker has taken the file before the form
        // is submitted.
        page.WaitForAssertion(() => Assert.Contains("red.png", page.Markup));
        page.Find("form").Submit();

        // A successful add navigates back to /product.
        page.WaitForAssertion(() => Assert.EndsWith("/product", Nav.Uri), TimeSpan.FromSeconds(5));
        var stored = Stored("黑色短袖")!;
        Assert.Equal((cats[1], 5.5m, true), (stored.CategoryId, stored.Price, stored.IsMarked));
        // The stored name gets a prefix before -red.png, so the same file name does not reuse the
        // marked product's address, as the next assertions check.
        Assert.EndsWith("-red.png", stored.ImageName);
        Assert.StartsWith("http://localhost/storage/", stored.ImageUrl);
        Assert.NotEqual(Stored("红色短袖")!.ImageUrl, stored.ImageUrl);
        // The thumbnail is the new image address plus the same processing suffix that Thumb
        // carries.
        Assert.Equal(stored.ImageUrl + "?imageMogr2/thumbnail/!5p", stored.Thumbnail);
        // The PUT went to the pre-signed address without the sign-in header, and the file comes back.
        await Services.GetRequiredService<UploadManager>().WaitForAllUploadsAsync();
        // The server returns exactly the uploaded bytes.
        Assert.Equal(image, await Client.GetByteArrayAsync(stored.ImageUrl));
        AssertSharedList(ps => ps.Any(p => p.Name == "黑色短袖"));

        // The list now shows the new product's thumbnail as an img src.
        var list = await OpenList("product/list/False");
        Assert.NotNull(list.Find($"tbody img[src='{stored.Thumbnail}']"));
    }

    [Fact]
    public async Task AFailedUploadIsReportedToTheWait()
    {
        var uploads = Services.GetRequiredService<UploadManager>();
        // The task throws as soon as it runs. The short delay lets it fault before the wait is
        // called, and the wait still rethrows the same exception type.
        uploads.AddUploadTask(() => throw new IOException("上传失败"));
        await Task.Delay(200);
        await Assert.ThrowsAsync<IOException>(uploads.WaitForAllUploadsAsync);
    }

    [Fact]
    public async Task ChoosingAPictureAsksOnceAndDisablesTheButtonsMeanwhile()
    {
        await SignInAsync();
        // An Add page opened and left before: its picker must no longer answer.
        RenderPage<Pages.Add>().WaitForElement("input[type=file]");
        // Tears down that first Add page before the second one is rendered.
        await DisposeComponentsAsync();
        var page = RenderPage<Pages.Add>();
        page.WaitForElement("input[type=file]");

        page.FindAll("button.mud-fab")[1].Click();
        // While the picker is open, every floating button on the page carries disabled.
        page.WaitForAssertion(() => Assert.All(page.FindAll("button.mud-fab"), b => Assert.True(b.HasAttribute("disabled"))));
        // A single triggerFileInput call shows that the disposed page's picker did not answer as
        // well.
        Assert.Single(JSInterop.Invocations["triggerFileInput"]);
    }

    [Fact]
    public async Task AddRefusesADuplicateName()
    {
        await SignInAsync();
        var cats = Seed();
        var page = RenderPage<Pages.Add>();
        page.WaitForElement("input[type=file]");
        var template = page.FindComponent<Pages.ProductUpdateTemplate>();
        // The name is already seeded, and the product is put in the same category as the seeded
        // one.
        template.Find("input").Input("蓝色裤子");
        await page.InvokeAsync(() => template.FindComponent<MudSelect<int>>().Instance.ValueChanged.InvokeAsync(cats[2]));
        page.Find("form").Submit();
        // The page shows the duplicate message, and the count below proves no second row was
        // written.
        page.WaitForAssertion(() => Assert.Contains(MySettings.DuplicationString, page.Markup), TimeSpan.FromSeconds(5));
        Assert.Equal(1, Server.Data(db => db.Products.Count(p => p.Name == "蓝色裤子")));

    }

    [Fact]
    public async Task EditChangesFieldsRemovesTheImageAndKeepsTheStock()
    {
        await SignInAsync();
        Seed();
        var id = Stored("红色短袖")!.Id;
        var page = RenderPage<Pages.Edit>(("id", id));
        // The stored image name appearing in the markup means the product has loaded into the
        // form.
        page.WaitForAssertion(() => Assert.Contains("red.png", page.Markup), TimeSpan.FromSeconds(5));

        var template = page.FindComponent<Pages.ProductUpdateTemplate>();
        // The select names the product's category, a child category here.
        page.WaitForAssertion(() => Assert.Equal("短袖", template.FindComponent<MudSelect<int>>().Instance.Text));
        template.Find("input").Input("红色长袖");
        template.FindComponent<MudNumericField<decimal>>().Find("input").Change("8");
        // The card header's button clears the image, as the empty ImageUrl and Thumbnail checked
        // below require.
        page.Find(".mud-card-header button").Click();
        // Stock moved while the form was open: the edit keeps the stored quantity.
        Server.Data(db => db.Database.ExecuteSql($"UPDATE Products SET Quantity = 9 WHERE Id = {id}"));
        page.Find("form").Submit();

        page.WaitForAssertion(() => Assert.EndsWith("/product", Nav.Uri), TimeSpan.FromSeconds(5));
        var stored = Server.Data(db => db.Products.Single(p => p.Id == id));
        // Name and price come from the form, while the quantity of 9 comes from the database
        // rather than the 7 the form loaded.
        Assert.Equal(("红色长袖", 8m, 9m), (stored.Name, stored.Price, stored.Quantity));
        Assert.True(string.IsNullOrEmpty(stored.ImageUrl) && string.IsNullOrEmpty(stored.Thumbnail));
        AssertSharedList(ps => ps.Any(p => p.Name == "红色长袖"));
    }

    [Fact]
    public async Task DeleteAfterConfirmingRefusesAProductThatPiecesReferTo()
    {
        await SignInAsync();
        Seed();
        // A piece that references the marked product makes deleting that product fail on the
        // foreign key.
        Server.Data(db =>
        {
            db.Pieces.Add(new Piece { ProductId = db.Products.Single(p => p.Name == "红色短袖").Id, Quantity = 1, StaffName = "张三" });
            return db.SaveChanges();
        });
        var page = await OpenList("product/list/False");

        // The last button in the row opens a confirmation dialog, and the dialog's delete button
        // confirms it.
        void Delete(string name)
        {
            page.FindAll("tbody tr").Single(r => r.TextContent.Contains(name)).QuerySelectorAll("button").Last().Click();
            page.WaitForElement(".mud-dialog");
            page.FindAll(".mud-dialog button").Single(b => b.TextContent.Contains("删除")).Click();
        }

        Delete("红色短袖");
        // The page shows the foreign-key message and the product stays stored.
        page.WaitForAssertion(() => Assert.Contains(MySettings.ForeignkeyFailsString, page.Markup), TimeSpan.FromSeconds(5));
        Assert.NotNull(Stored("红色短袖"));

        // The shirt has no pieces referring to it, so its delete goes through.
        Delete("白色衬衫");
        page.WaitForAssertion(() => Assert.Contains("白色衬衫已经被删除", page.Markup), TimeSpan.FromSeconds(5));
        Assert.Null(Stored("白色衬衫"));
        page.WaitForAssertion(() => Assert.DoesNotContain("白色衬衫", Names(page)));
        // ps.Any() stops an empty list from passing the All check trivially.
        AssertSharedList(ps => ps.Any() && ps.All(p => p.Name != "白色衬衫"));
    }

    [Fact]
    public async Task ThumbnailOpensTheFullSizeImage()
    {
        await SignInAsync();
        Seed();
        var page = await OpenList("product/list/False");

        // Clicking the thumbnail opens a dialog whose image is the full-size address, which is
        // Thumb without its suffix.
        page.Find($"tbody img[src='{Thumb}']").Click();
        page.WaitForElement(".mud-dialog img");
        Assert.Equal("http://localhost/storage/13800000001/red.png", page.Find(".mud-dialog img").GetAttribute("src"));
        Assert.Contains("red.png", page.Find(".mud-dialog-title").TextContent);
        // The dialog's open button calls JS open with the full-size address.
        page.FindAll(".mud-dialog button").Single(b => b.TextContent.Contains("打开")).Click();
        page.WaitForAssertion(() => Assert.Contains(JSInterop.Invocations["open"], i => Equals(i.Arguments[0], "http://localhost/storage/13800000001/red.png")));
    }
}
