/*
 * Tests for the subscription page and the team chip in the account menu sign in and render the
 * page inside the shell. AddMember can first write a team membership with its paid order to the
 * user database. The purchase is tried through the page's consent checkbox and button and through
 * the payment endpoint, and the tests check that no member or order gets written.
 */
using System.Net.Http.Json;
using BELVIRIA.Shared.Base.Pages;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Models.Models.WxWebApi;
using BELVIRIA.Tests.Harness;
using Bunit;

namespace BELVIRIA.Tests;

/// <summary>
/// The subscription page and the team chip in the sign-in menu, on the billing stand-ins: the
/// purchase is always refused, and a team exists only when a test adds one to the user DB.
/// </summary>
public class SubscriptionTests : AppTest
{
    /// <summary>
    /// A fixed expiry lets the page's expiry text be compared with ExDate's string form.
    /// </summary>
    static readonly DateTime ExDate = new(2030, 6, 30);

    /// <summary>Adds a team membership with a paid order for the signed-in user, as the server
    /// would after a verified payment.</summary>
    void AddMember(bool active, string phone = "13800000001") => Server.Users(db =>
    {
        // Single throws unless exactly one user has the phone.
        var user = db.WxUsers.Single(u => u.Phone == phone);
        db.GroupMembers.Add(new GroupMember
        {
            WxUserId = user.Id, GoodsId = 1, Name = "一车间", RoleId = 1, IsActive = active,
            Order = new Order { WxUserId = user.Id, GoodsId = 1, Outno = "T1", ReMark = "OK", ExDate = ExDate },
        });
        return db.SaveChanges();
    });

    static void ClickButton(IRenderedComponent<Shared.Base.Shared.MainLayout> page, string text) =>
        page.FindAll("button").First(b => b.TextContent.Contains(text)).Click();

    [Fact]
    public async Task OfferNeedsConsentAndTheRefusedPurchaseGrantsNothing()
    {
        await SignInAsync();
        var page = RenderPage<Subscription>();
        page.WaitForAssertion(() => Assert.Contains("立刻订阅", page.Markup), TimeSpan.FromSeconds(5));
        Assert.Contains("云数据库，实现数据共享，多人协作，不再担心数据丢失。", page.Markup);
        Assert.Contains("¥1 /年", page.Markup);
        Assert.Equal("https://tdesign.gtimg.com/mobile/demos/swiper1.png", page.Find(".mud-avatar img").GetAttribute("src"));
        Assert.Equal(["高性能数据库", "上传图片", "权限管理", "团队协作", "优先技术支持"],
            page.FindAll(".mud-list-item").Select(i => i.TextContent.Trim()));

        ClickButton(page, "立刻订阅");
        // Without consent, the click only shows the consent message; neither the progress text nor
        // the failure text appears.
        page.WaitForAssertion(() => Assert.Contains("必须同意才能订阅。", page.Markup));
        Assert.DoesNotContain("订阅失败或取消", page.Markup);
        Assert.DoesNotContain("正在发起订阅", page.Markup);

        page.Find(".mud-main-content input[type=checkbox]").Change(true);
        ClickButton(page, "立刻订阅");
        page.WaitForAssertion(() => Assert.Contains("订阅失败或取消", page.Markup));
        Assert.Contains("立刻订阅", page.Markup);
        // Members and orders are counted together, so 0 means neither table was written.
        Assert.Equal(0, Server.Users(db => db.GroupMembers.Count() + db.Orders.Count()));

        // A receipt sent to the server is refused too.
        var reply = await (await Client.PutAsJsonAsync("api/ProcessPaymentOrder", "receipt")).Content.ReadFromJsonAsync<ErrMessage>();
        Assert.False(reply!.IsSuccess);
        Assert.Equal(0, Server.Users(db => db.GroupMembers.Count() + db.Orders.Count()));

        // The page keeps polling, so a team the server grants later shows up.
        AddMember(active: true);
        page.WaitForAssertion(() => Assert.Contains("管理团队", page.Markup), TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task ActiveTeamShowsNameStatusAndExpiry()
    {
        await SignInAsync();
        AddMember(active: true);
        var page = RenderPage<Subscription>();
        page.WaitForAssertion(() => Assert.Contains("管理团队", page.Markup), TimeSpan.FromSeconds(5));
        Assert.Contains("团队名称：一车间", page.Markup);
        Assert.Contains("当前状态：有效", page.Markup);
        // The expected text uses ExDate's default string form, so the page must format the date
        // the same way.
        Assert.Contains("到期日期：" + ExDate, page.Markup);
        Assert.DoesNotContain("立刻订阅", page.Markup);
    }

    [Theory]
    [InlineData(null, null, "立刻订阅")]
    [InlineData(false, "团队已下线", "立刻订阅")]
    [InlineData(true, "一车间", "管理团队")]
    public async Task MenuChipFollowsTheTeam(bool? active, string? chip, string pageShows)
    {
        await SignInAsync();
        // Null adds no membership. An inactive one shows the offline chip, and the page still
        // offers the subscription.
        if (active is { } a)
            AddMember(a);
        var page = RenderPage<Subscription>();
        page.WaitForAssertion(() => Assert.Contains(pageShows, page.Markup), TimeSpan.FromSeconds(5));
        page.Find(".mud-appbar .mud-menu-activator").Click();
        page.WaitForAssertion(() => Assert.Contains("退出登录", page.Markup));
        var chips = page.FindAll(".mud-popover-open .mud-chip").Select(c => c.TextContent.Trim()).ToList();
        // The 管理员 chip is always listed first, and a team chip, if any, follows it.
        Assert.Equal(chip is null ? ["管理员"] : ["管理员", chip], chips);
    }
}
