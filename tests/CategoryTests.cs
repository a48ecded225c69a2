/*
 * Drives the category and group pages through bUnit against the stub server's data. Each test
 * seeds rows through Server.Data, renders a page inside the main layout (signing in first in most
 * tests), acts on the MudBlazor markup by CSS selector, and then checks both the markup and the
 * stored rows. Some refusals are checked by calling the evtano endpoints directly through Client.
 * The cache checks read the client's memory cache through IHttpClient after the pages have run.
 */
using System.Net.Http.Json;
using AngleSharp.Dom;
using BELVIRIA.Shared.Base.Shared;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Models.Statics;
using BELVIRIA.Shared.Pages.Category;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Tests.Harness;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using GroupPages = BELVIRIA.Shared.Pages.Group;

namespace BELVIRIA.Tests;

/// <summary>
/// Categories (list, add, edit, delete, the tree selection) and groups (list, add, edit, delete).
/// </summary>
public class CategoryTests : AppTest
{

    /// <summary>Roots 面料 (1) and 辅料 (2), and 拉链 (3) under 辅料.</summary>
    void SeedCategories() => Server.Data(db =>
    {
        var fabric = new Category { CategoryName = "面料", CategoryPrice = 1.5m };
        var trims = new Category { CategoryName = "辅料", CategoryPrice = 2m };
        db.Categories.AddRange(fabric, trims);
        // This first save gives 辅料 its generated Id, which the child's ParentId needs.
        db.SaveChanges();
        db.Categories.Add(new Category { CategoryName = "拉链", CategoryPrice = 0.3m, ParentId = trims.Id });
        return db.SaveChanges();
    });

    /// <summary>
    /// Reads without tracking and gives null when no category has exactly that name.
    /// </summary>
    Category? Find(string name) => Server.Data(db => db.Categories.AsNoTracking().FirstOrDefault(c => c.CategoryName == name));

    async Task<IRenderedComponent<MainLayout>> OpenAsync<TPage>(params (string, object?)[] parameters) where TPage : IComponent
    {
        await SignInAsync();
        var page = RenderPage<TPage>(parameters);
        // Waits until MainTemplete has loaded the settings, so the tests act only on a page whose
        // settings-dependent fields, such as the master price, are final.
        page.WaitForAssertion(() => Assert.NotNull(page.FindComponent<MainTemplete>().Instance.settings));
        return page;
    }

    static void Search(IRenderedComponent<MainLayout> page, string text) =>
        page.Find("input[placeholder='查找']").Change(text);

    /// <summary>
    /// Takes the last table row whose text contains the given text and throws when none does, so
    /// the text must pick out the row meant.
    /// </summary>
    static IElement Row(IRenderedComponent<MainLayout> page, string text) =>
        page.FindAll("tbody tr.mud-table-row").Last(r => r.TextContent.Contains(text));

    /// <summary>Clicks a row's delete button and confirms in the message box.</summary>
    static void Delete(IRenderedComponent<MainLayout> page, string text)
    {
        // Takes the last button in the 操作 cell as the delete button, then confirms with the dialog
        // button labelled 删除.
        Row(page, text).QuerySelectorAll("td[data-label='操作'] button").Last().Click();
        page.WaitForElement(".mud-dialog");
        page.FindAll(".mud-dialog button").First(b => b.TextContent.Contains("删除")).Click();
    }

    static void Submit(IRenderedComponent<MainLayout> page) => page.Find("form").Submit();

    [Fact]
    public async Task ListShowsRootsWithChildrenAndSearchFilters()
    {
        SeedCategories();
        var page = await OpenAsync<List>();
        // Only the two roots are rows at first; the child stays hidden until its parent is
        // expanded.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr.mud-table-row").Count));
        Assert.DoesNotContain("拉链", page.Markup);

        // The row's first button expands it; the click runs through InvokeAsync on the renderer's
        // dispatcher.
        await page.InvokeAsync(() => Row(page, "辅料").QuerySelector("button")!.Click());
        page.WaitForAssertion(() => Assert.Contains("拉链", page.Markup));

        Search(page, "拉");
        // Searching 拉 drops 面料 but keeps 辅料, whose child 拉链 matches.
        page.WaitForAssertion(() => Assert.DoesNotContain("面料", page.Markup));
        Assert.Contains("辅料", page.Markup);
        Search(page, "面");
        page.WaitForAssertion(() => Assert.DoesNotContain("辅料", page.Markup));
    }

    [Fact]
    public async Task AddCategoryUnderAParentSavesAndReturnsToTheList()
    {
        SeedCategories();
        var page = await OpenAsync<Add>();
        page.WaitForElement("form input");
        page.Find("form input").Input("纽扣");
        // Pressing the mouse on the select control opens its popover list; the list includes a 无上级
        // choice besides the categories.
        page.Find("form .mud-select .mud-input-control").MouseDown();
        page.WaitForElement(".mud-popover-open .mud-list-item");
        Assert.Contains("无上级", page.Find(".mud-popover-open").TextContent);
        page.FindAll(".mud-popover-open .mud-list-item").First(i => i.TextContent.Contains("辅料")).Click();
        // The last form input is the price; here 0.5 becomes CategoryPrice.
        page.FindAll("form input").Last().Change("0.5");
        Submit(page);

        // The address is compared case-insensitively on /Category.
        page.WaitForAssertion(() => Assert.EndsWith("/Category", Nav.Uri, StringComparison.OrdinalIgnoreCase));
        var saved = Find("纽扣")!;
        Assert.Equal(Find("辅料")!.Id, saved.ParentId);
        Assert.Equal(0.5m, saved.CategoryPrice);
        // The saved Oprator is checked against 13800000001, the account the test signed in with.
        Assert.Equal("13800000001", saved.Oprator);
    }

    [Fact]
    public async Task CategoryRefusals()
    {
        SeedCategories();
        var page = await OpenAsync<Add>();
        page.WaitForElement("form input");
        page.Find("form input").Input("面料");
        Submit(page);
        page.WaitForAssertion(() => Assert.Contains(MySettings.DuplicationString, page.Markup));
        // After the duplicate is refused, the address stays at the root instead of moving to the
        // list.
        Assert.EndsWith("/", Nav.Uri);

        // Two levels only: a child cannot be a parent.
        var reply = await Client.PostAsJsonAsync("evtano/category/create", new Category { CategoryName = "小拉链", ParentId = Find("拉链")!.Id });
        // 拉链 already has a parent, so a category under it is refused with FailedString.
        Assert.Equal(MySettings.FailedString, (await reply.Content.ReadFromJsonAsync<ErrMessage>())!.ErrMsg);
        // "无上级" (0) stores a root.
        reply = await Client.PostAsJsonAsync("evtano/category/create", new Category { CategoryName = "线", ParentId = 0 });
        Assert.True((await reply.Content.ReadFromJsonAsync<ErrMessage>())!.IsSuccess);
        // A ParentId of 0 is stored as null, which makes the category a root.
        Assert.Null(Find("线")!.ParentId);
    }

    [Fact]
    public async Task MasterPriceIsOfferedOnlyWhenSettingsSayIsShifu()
    {
        var page = await OpenAsync<Add>();
        page.WaitForElement("form input");
        // The seeded settings row leaves IsShifu false, so the master price field is absent.
        Assert.DoesNotContain("师傅单价", page.Markup);

        // Sets IsShifu in the database directly; the page is then disposed and reopened so that it
        // loads the new settings.
        Server.Data(db => db.Settings.Where(s => s.Id == 1).ExecuteUpdate(s => s.SetProperty(x => x.IsShifu, true)));
        await DisposeComponentsAsync();
        page = await OpenAsync<Add>();
        page.WaitForAssertion(() => Assert.Contains("师傅单价", page.Markup));
        page.Find("form input").Input("里布");
        // With IsShifu on, the last input is the master price, saved as CategoryPrice2.
        page.FindAll("form input").Last().Change("0.8");
        Submit(page);
        page.WaitForAssertion(() => Assert.Equal(0.8m, Find("里布")?.CategoryPrice2));
    }

    [Fact]
    public async Task EditCategoryLoadsAndSaves()
    {
        SeedCategories();
        var id = Find("面料")!.Id;
        var page = await OpenAsync<Edit>(("id", id));
        // Waits until the loaded category fills the name input before the test edits it.
        page.WaitForAssertion(() => Assert.Equal("面料", page.Find("form input").GetAttribute("value")));
        page.Find("form input").Input("面料A");
        page.FindAll("form input").Last().Change("1.8");
        Submit(page);

        page.WaitForAssertion(() => Assert.EndsWith("/category", Nav.Uri));
        var saved = Find("面料A")!;
        // The same Id shows that the edit updated the row instead of adding a new one.
        Assert.Equal(id, saved.Id);
        Assert.Equal(1.8m, saved.CategoryPrice);
    }

    [Fact]
    public async Task EditFollowsTheAddressToAnotherCategory()
    {
        SeedCategories();
        var page = await OpenAsync<Edit>(("id", Find("面料")!.Id));
        page.WaitForAssertion(() => Assert.Equal("面料", page.Find("form input").GetAttribute("value")));
        // The router gives the page already shown another category's id.
        page.Render(p => p.Add(l => l.Body, b =>
        {
            b.OpenComponent<Edit>(0);
            b.AddComponentParameter(1, "id", Find("辅料")!.Id);
            b.CloseComponent();
        }));
        page.WaitForAssertion(() => Assert.Equal("辅料", page.Find("form input").GetAttribute("value")));
        Submit(page);
        page.WaitForAssertion(() => Assert.EndsWith("/category", Nav.Uri));
        // Submitting unchanged keeps 辅料's price of 2, so the form held 辅料's loaded values, not
        // 面料's.
        Assert.Equal(2m, Find("辅料")!.CategoryPrice);
    }

    [Fact]
    public async Task DeleteAChildButRefuseACategoryStillInUse()
    {
        SeedCategories();
        // Gives 面料 a product, so 面料 is still in use.
        Server.Data(db => { db.Products.Add(new Product { Name = "夹克", CategoryId = db.Categories.Single(c => c.CategoryName == "面料").Id }); return db.SaveChanges(); });
        var page = await OpenAsync<List>();
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr.mud-table-row").Count));

        Delete(page, "辅料");
        // 辅料 still has the child 拉链, so its delete is refused with ForeignkeyFailsString and the
        // row stays.
        page.WaitForAssertion(() => Assert.Contains(MySettings.ForeignkeyFailsString, page.Markup));
        Assert.NotNull(Find("辅料"));
        // Deleting 面料 directly through the API is refused because the product uses it.
        var reply = await Client.DeleteFromJsonAsync<ErrMessage>($"evtano/category/{Find("面料")!.Id}");
        Assert.Equal(MySettings.ForeignkeyFailsString, reply!.ErrMsg);

        await page.InvokeAsync(() => Row(page, "辅料").QuerySelector("button")!.Click());
        page.WaitForAssertion(() => Assert.Contains("拉链", page.Markup));
        // The childless 拉链 is deleted and a confirmation message names it.
        Delete(page, "拉链");
        page.WaitForAssertion(() => Assert.Contains("拉链已经被删除", page.Markup));
        Assert.Null(Find("拉链"));
        // The list the other pages read from the cache follows the delete.
        var cached = await Services.GetRequiredService<IHttpClient>().GetMemoryCacheAsync<IList<Category>>("evtano/category");
        // The cached list that other pages read no longer shows 拉链 under 辅料.
        Assert.Empty(cached!.Single(c => c.CategoryName == "辅料").Children);
    }

    [Fact]
    public async Task AddedCategoryReachesTheCachedListThroughTheList()
    {
        SeedCategories();
        var http = Services.GetRequiredService<IHttpClient>();
        await SignInAsync();
        var page = RenderPage<Add>();
        page.WaitForElement("form input");
        // Opening the Add page has already filled the cache with the two roots.
        Assert.Equal(2, (await http.GetMemoryCacheAsync<IList<Category>>("evtano/category"))!.Count);
        page.Find("form input").Input("纽扣");
        Submit(page);
        page.WaitForAssertion(() => Assert.NotNull(Find("纽扣")));

        await DisposeComponentsAsync();
        page = RenderPage<List>();
        // Opening the List again refreshes the cache, so the new category appears there too.
        page.WaitForAssertion(() => Assert.Contains("纽扣", page.Markup));
        Assert.Contains((await http.GetMemoryCacheAsync<IList<Category>>("evtano/category"))!, c => c.CategoryName == "纽扣");
    }

    [Fact]
    public void TreeReportsEveryTickedCategory()
    {
        SeedCategories();
        // Loads only the roots, with their children, as the tree expects.
        var roots = Server.Data(db => db.Categories.AsNoTracking().Include(c => c.Children).Where(c => c.ParentId == null).ToList());
        IReadOnlyCollection<Category> selected = [];
        var tree = Render<ShowMudList>(p => p.Add(t => t.categorys, roots)
            .Add(t => t.SelectedChanged, (IReadOnlyCollection<Category> s) => selected = s));

        // The first checkbox belongs to 面料 and the second to 辅料.
        tree.FindAll("input[type=checkbox]")[0].Change(true);
        Assert.Equal(["面料"], selected.Select(c => c.CategoryName));
        // Ticking a parent ticks its children too.
        tree.FindAll("input[type=checkbox]")[1].Change(true);
        // Ticking 辅料 also reports its child 拉链; Equivalent ignores the order.
        Assert.Equivalent(new[] { "面料", "辅料", "拉链" }, selected.Select(c => c.CategoryName));
        tree.FindAll("input[type=checkbox]")[0].Change(false);
        // Unticking 面料 removes only 面料 from the selection.
        Assert.Equivalent(new[] { "辅料", "拉链" }, selected.Select(c => c.CategoryName));
    }

    [Fact]
    public async Task GroupListHidesGroupOneSearchesAndDeletes()
    {
        Server.Data(db => { db.Groups.AddRange(new Group { Name = "一组" }, new Group { Name = "二组" }); return db.SaveChanges(); });
        var page = await OpenAsync<GroupPages.List>();
        // Three groups exist (单算, seeded with Id 1, plus the two added), but the list shows only
        // two rows, so group 1 is hidden.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr.mud-table-row").Count));
        Assert.DoesNotContain(MySettings.IsSingleString, page.Markup);

        Search(page, "二");
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr.mud-table-row")));
        Delete(page, "二组");
        page.WaitForAssertion(() => Assert.Contains("二组已经被删除", page.Markup));
        // Group 1 and 一组 remain, in Id order.
        Assert.Equal(["单算", "一组"], Server.Data(db => db.Groups.OrderBy(g => g.Id).Select(g => g.Name).ToList()));
        var cached = await Services.GetRequiredService<IHttpClient>().GetMemoryCacheAsync<IList<Group>>("evtano/group");
        Assert.DoesNotContain(cached!, g => g.Name == "二组");
    }

    [Fact]
    public async Task GroupRefusals()
    {
        Server.Data(db =>
        {
            var group = new Group { Name = "一组" };
            // Adding the staff member with a new Group object also inserts the group, so 一组 is in
            // use.
            db.Staffs.Add(new Staff { Name = "张三", Group = group });
            return db.SaveChanges();
        });
        var page = await OpenAsync<GroupPages.List>();
        // One row, because group 1 is hidden from the list.
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr.mud-table-row")));
        Delete(page, "一组");
        page.WaitForAssertion(() => Assert.Contains(MySettings.ForeignkeyFailsString, page.Markup));
        // The refused delete leaves the staff member in place.
        Assert.Equal(1, Server.Data(db => db.Staffs.Count()));

        var reply = await Client.DeleteFromJsonAsync<ErrMessage>("evtano/group/1");
        // Group 1 cannot be deleted directly, nor renamed, and its name stays 单算.
        Assert.False(reply!.IsSuccess);
        var rename = await Client.PutAsJsonAsync("evtano/group/1", new Group { Name = "改名" });
        Assert.False((await rename.Content.ReadFromJsonAsync<ErrMessage>())!.IsSuccess);
        Assert.Equal("单算", Server.Data(db => db.Groups.Single(g => g.Id == 1).Name));
    }

    [Fact]
    public async Task AddAndEditGroup()
    {
        var page = await OpenAsync<GroupPages.Add>();
        page.WaitForElement("form input");
        page.Find("form input").Input("一组");
        Submit(page);
        page.WaitForAssertion(() => Assert.EndsWith("/group", Nav.Uri));
        var id = Server.Data(db => db.Groups.Single(g => g.Name == "一组").Id);

        await DisposeComponentsAsync();
        page = RenderPage<GroupPages.Add>();
        page.WaitForElement("form input");
        page.Find("form input").Input("一组");
        Submit(page);
        // A second group with the same name is refused as a duplicate.
        page.WaitForAssertion(() => Assert.Contains(MySettings.DuplicationString, page.Markup));

        await DisposeComponentsAsync();
        page = RenderPage<GroupPages.Edit>(("id", id));
        page.WaitForAssertion(() => Assert.Equal("一组", page.Find("form input").GetAttribute("value")));
        page.Find("form input").Input("一组B");
        Submit(page);
        // The rename is checked in the database by the group's Id.
        page.WaitForAssertion(() => Assert.Equal("一组B", Server.Data(db => db.Groups.Single(g => g.Id == id).Name)));
    }
}
