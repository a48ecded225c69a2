using System.Net.Http.Json;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Models.Models.WxWebApi;
using BELVIRIA.Shared.Models.Statics;
using BELVIRIA.Tests.Harness;
using Bunit;
using Microsoft.AspNetCore.Components;
using BELVIRIA.Shared.Services.Interface;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace BELVIRIA.Tests;

/// <summary>
/// The home page: feature tiles, notifications, the beginner guide, today's dashboard, help and
/// the version line.
/// </summary>
public class HomeTests : AppTest
{
    /// <summary>
    /// Generous because the page loads its data through the in-process server.
    /// </summary>
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Single fails unless exactly one user has this phone, so call it only after that phone has
    /// signed in. The default is the phone the tests treat as the first user.
    /// </summary>
    int UserId(string phone = "13800000001") => Server.Users(db => db.WxUsers.Single(u => u.Phone == phone).Id);

    void AddMessage(int userId, string title, string? type, string? url = null) => Server.Users(db =>
    {
        // Type sets the alert colour, and Url is what the alert's link opens.
        db.Messages.Add(new Message { WxUserId = userId, Title = title, Content = title + "内容", Type = type, Url = url });
        return db.SaveChanges();
    });

    [Fact]
    public async Task TilesLinkToTheirPages()
    {
        await SignInAsync();
        var page = RenderPage<Shared.Pages.Index>();
        page.WaitForAssertion(() => Assert.Contains("核心功能", page.Markup), Wait);
        foreach (var (url, label) in new[] { ("piece/add", "计件"), ("stock/add", "出入库"), ("salary", "日工资"), ("salary/month", "月工资"),
            ("inventory", "库存"), ("reports/todaysproducts", "生产"), ("staff", "员工"), ("product", "产品"), ("group", "分组"), ("category", "分类") })
            Assert.Contains(label, page.Find($"a.mud-button-filled[href='{url}']").TextContent);
    }

    [Fact]
    public async Task VersionLineNamesTheAppAndVersion()
    {
        await SignInAsync();
        var page = RenderPage<Shared.Pages.Index>();
        page.WaitForAssertion(() => Assert.Matches(@"欢迎使用 易格计件 \d+\.\d+\.\d+", page.Markup), Wait);
    }

    [Fact]
    public async Task MessagesShowColouredOpenTheirLinkAndCloseForGood()
    {
        await SignInAsync();
        var userId = UserId();
        AddMessage(userId, "续费提醒", "warning", "https://example.com/pay");
        var page = RenderPage<Shared.Pages.Index>();
        // Two alerts: the seeded message plus the welcome note pointing to the guide.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".mud-alert").Count), Wait);
        Assert.Contains("欢迎使用，请先查看新手指南。", page.Markup);
        var warning = page.FindAll(".mud-alert").Single(a => a.TextContent.Contains("续费提醒"));
        Assert.Contains("mud-alert-text-warning", warning.ClassName);

        warning.QuerySelector(".mud-link")!.Click();
        // The link opens through the JS call "open", with the message URL as its first argument.
        page.WaitForAssertion(() => Assert.Contains(JSInterop.Invocations, i => i.Identifier == "open" && (string?)i.Arguments[0] == "https://example.com/pay"), Wait);

        // Found again after the click, since the re-render may replace the alert elements. Its
        // button closes the alert.
        page.FindAll(".mud-alert").Single(a => a.TextContent.Contains("续费提醒")).QuerySelector("button")!.Click();
        page.WaitForAssertion(() => Assert.Single(page.FindAll(".mud-alert")), Wait);
        // Closing marks the message read and drops it from the API list, so it does not come back
        // on the next load.
        Assert.True(Server.Users(db => db.Messages.Single(m => m.Title == "续费提醒").IsRead));
        var listed = await Client.GetFromJsonAsync<List<Message>>("api/Messages");
        Assert.DoesNotContain(listed!, m => m.Title == "续费提醒");
    }

    [Fact]
    public async Task MessagesAreOnlyTheCallersOwn()
    {
        await SignInAsync("13800000002");
        var other = UserId("13800000002");
        AddMessage(other, "别人的消息", "error");
        await SignInAsync();
        var page = RenderPage<Shared.Pages.Index>();
        // Only the welcome alert is shown.
        page.WaitForAssertion(() => Assert.Single(page.FindAll(".mud-alert")), Wait);
        Assert.DoesNotContain("别人的消息", page.Markup);

        var id = Server.Users(db => db.Messages.Single(m => m.Title == "别人的消息").Id);
        // Deleting someone else's message answers as if it did not exist, and leaves it unread.
        var reply = await (await Client.DeleteAsync($"api/Messages/{id}")).Content.ReadFromJsonAsync<ErrMessage>();
        Assert.Equal(MySettings.NodataString, reply!.ErrMsg);
        Assert.False(Server.Users(db => db.Messages.Single(m => m.Id == id).IsRead));
    }

    [Fact]
    public async Task TwoSessionsEachSendTheirOwnSignIn()
    {
        // Each scope acts as its own browser session with its own IHttpClient. The second sign-in
        // must not replace the first.
        using var first = Services.CreateScope();
        using var second = Services.CreateScope();
        async Task SignIn(IServiceScope session, string phone) =>
            await session.ServiceProvider.GetRequiredService<IHttpClient>().LoginFromTicket(await Server.TicketAsync(phone));
        await SignIn(first, "13800000001");
        await SignIn(second, "13800000002");
        // UserId() is the first phone, so the first session must see this message.
        AddMessage(UserId(), "第一位的消息", "info");
        var messages = await first.ServiceProvider.GetRequiredService<IHttpClient>().GetAsync<IList<Message>>("api/Messages");
        Assert.Contains(messages!, m => m.Title == "第一位的消息");
    }

    [Fact]
    public async Task GuideLinksAndNeverShowAgain()
    {
        await SignInAsync();
        var page = RenderPage<Shared.Pages.Index>();
        page.WaitForAssertion(() => Assert.Contains("初学者引导", page.Markup), Wait);
        foreach (var (url, label) in new[] { ("staff", "员工"), ("category", "分类"), ("product", "产品"), ("group", "分组"), ("piece", "计件"), ("stock", "出入库") })
            page.WaitForAssertion(() => Assert.Contains(page.FindAll($".mud-chat a[href='{url}']"), a => a.TextContent == label), Wait);

        // Two "next" clicks reach the last step, where the finish button is.
        for (var i = 0; i < 2; i++)
            page.FindAll("button").First(b => b.TextContent.Contains("学习下一步")).Click();
        page.FindAll("button").First(b => b.TextContent.Contains("完成本指引")).Click();
        page.WaitForAssertion(() => Assert.Contains("感谢您完成本指引", page.Markup), Wait);
        page.FindAll(".mud-checkbox").Single(c => c.TextContent.Contains("勾选这里")).QuerySelector("input")!.Change(true);
        // The tick is stored as the string "True" under this key.
        Assert.Equal("True", Storage.Items["pref:FirstStudy"]);

        // Rendering again reads the stored preference: the guide stays hidden while the tiles and
        // the welcome still show.
        await DisposeComponentsAsync();
        var again = RenderPage<Shared.Pages.Index>();
        again.WaitForAssertion(() => Assert.Contains("核心功能", again.Markup), Wait);
        again.WaitForAssertion(() => Assert.Contains("欢迎使用", again.Markup), Wait);
        Assert.DoesNotContain("初学者引导", again.Markup);
    }

    [Fact]
    public async Task DashboardSumsTodaysEntries()
    {
        // Only today's rows count: 12 + 5 = 17 is the footer total below. Yesterday's 99 must be
        // left out.
        Server.Data(db =>
        {
            var root = new Category { CategoryName = "服装" };
            var shirts = new Category { CategoryName = "衬衫", Parent = root };
            var white = new Product { Name = "白衬衫", Category = shirts };
            var blue = new Product { Name = "蓝衬衫", Category = shirts };
            db.AddRange(
                new Piece { Product = white, Quantity = 12, StaffName = "张三", DateTime = DateTime.Now },
                new Piece { Product = blue, Quantity = 5, StaffName = "李四", DateTime = DateTime.Today },
                new Piece { Product = blue, Quantity = 99, StaffName = "李四", DateTime = DateTime.Today.AddDays(-1) });
            return db.SaveChanges();
        });
        await SignInAsync();
        // The layout asks for the window size through this call; the answer here is a wide screen.
        JSInterop.Setup<MudBlazor.Services.BrowserWindowSize>("mudResizeListener.getBrowserWindowSize").SetResult(new() { Width = 1400, Height = 900 });
        var page = RenderPage<Shared.Pages.Index>();
        page.WaitForAssertion(() => Assert.Contains("蓝衬衫", page.Markup), Wait);
        Assert.Contains("今日生产", page.Markup);
        var byName = page.FindComponent<Shared.Pages.Piece.Components.ShowPieceSumsTolist>();
        Assert.Contains("白衬衫", byName.Markup);
        Assert.Contains("17", byName.Find("tfoot").TextContent);
        // The product link carries the name, today's date as yyyy-MM-dd, and a trailing slash.
        Assert.NotNull(byName.Find($"a[href='piece/蓝衬衫/{DateTime.Today:yyyy-MM-dd}/']"));
    }

    [Fact]
    public async Task HelpOpensTheGuide()
    {
        await SignInAsync();
        var home = RenderPage<Shared.Pages.Index>();
        home.WaitForAssertion(() => Assert.NotNull(home.Find("a[href='help']")), Wait);
        await DisposeComponentsAsync();
        // The tile's href is 'help', so the page's route must be "/help". The page is then
        // rendered directly rather than through routing.
        Assert.Contains(typeof(Shared.Pages.Help).GetCustomAttributes(typeof(RouteAttribute), false), r => ((RouteAttribute)r).Template == "/help");
        var page = RenderPage<Shared.Pages.Help>();
        page.WaitForAssertion(() => Assert.Contains("第一步：设置基础资料", page.Markup), Wait);
        Assert.Contains("帮助中心", page.Markup);
    }
}
