/*
 * Covers sign-in and the app shell around it in bUnit against the in-process server. The login
 * dialog sends a code to a phone number or email, and the test reads that code back through
 * Server.LastCode. A correct code leaves a token and a ticket in secure storage and returns to the
 * ReturnUrl. Other tests check the layout's breadcrumb, menu links and share button; sign-out
 * clearing storage and the client's Authorization header; the privacy dialog and its leave page;
 * and a request sent with an expired bearer token getting a new one from the ticket.
 */
using System.Net.Http.Headers;
using BELVIRIA.Shared.Base.Pages;
using BELVIRIA.Shared.Base.Pages.Login;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Tests.Harness;
using Bunit;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;

namespace BELVIRIA.Tests;

/// <summary>
/// Start, sign-in, the app shell, sign-out, About, the privacy documents and token refresh.
/// </summary>
public class SignInTests : AppTest
{

    /// <summary>
    /// Navigates with ReturnUrl=piece before rendering, so a successful sign-in has a known place
    /// to return to. It then waits until the dialog's input slot exists.
    /// </summary>
    IRenderedComponent<Shared.Base.Shared.MainLayout> OpenLoginDialog()
    {
        Nav.NavigateTo("login?ReturnUrl=piece");
        var page = RenderPage<Login>();
        page.WaitForAssertion(() => Assert.Contains("马上登录", page.Markup));
        page.WaitForElement(".mud-dialog input.mud-input-slot");
        return page;
    }

    /// <summary>
    /// Ticks the consent box unless agree is false, then submits. The first submit asks for a code,
    /// and a later submit with the code signs in.
    /// </summary>
    static void Submit(IRenderedComponent<Shared.Base.Shared.MainLayout> page, bool agree = true)
    {
        if (agree)
            page.Find(".mud-dialog input[type=checkbox]").Change(true);
        page.Find(".mud-dialog form").Submit();
    }

    [Fact]
    public void SignedOutHomeSendsYouToLogin()
    {
        // Without a token, the home page redirects to login with an empty ReturnUrl.
        RenderPage<Shared.Pages.Index>();
        Assert.EndsWith("/login?ReturnUrl=", Nav.Uri);
    }

    [Fact]
    public void SignInByPhoneStoresTheTokenAndReturns()
    {
        var page = OpenLoginDialog();
        page.Find(".mud-dialog input.mud-input-slot").Change("13800000002");
        Submit(page);
        // The resend label appears once a code has been sent.
        page.WaitForAssertion(() => Assert.Contains("重发", page.Markup), TimeSpan.FromSeconds(5));
        page.Find(".mud-dialog input.mud-input-slot").Input(Server.LastCode("13800000002"));
        page.Find(".mud-dialog form").Submit();
        // The ticket arriving in storage marks the end of sign-in, and the token is checked after
        // it.
        page.WaitForAssertion(() => Assert.True(Storage.Items.ContainsKey("secure:ticket")), TimeSpan.FromSeconds(5));
        // The navigation history is searched for the ReturnUrl target rather than only the current
        // address.
        Assert.Contains(((BunitNavigationManager)Nav).History, h => h.Uri == "http://localhost/piece");
        Assert.False(string.IsNullOrEmpty(Storage.Items["secure:token"]));
    }

    [Fact]
    public void WrongCodeInvalidPhoneAndNoConsentAreRefused()
    {
        var page = OpenLoginDialog();
        // Five digits is not a valid phone number, so the dialog shows a validation message.
        page.Find(".mud-dialog input.mud-input-slot").Change("12345");
        Submit(page);
        page.WaitForAssertion(() => Assert.Contains("不是有效的手机号码。", page.Markup));

        page.Find(".mud-dialog input.mud-input-slot").Change("13800000003");
        // With consent unticked, the submit never reaches the server: its log holds no entry for
        // the number.
        page.Find(".mud-dialog input[type=checkbox]").Change(false);
        page.Find(".mud-dialog form").Submit();
        Assert.DoesNotContain(Server.Log, l => l.Contains("13800000003"));

        Submit(page);
        page.WaitForAssertion(() => Assert.Contains("重发", page.Markup), TimeSpan.FromSeconds(5));
        // Picks whichever of two fixed codes differs from the issued one, so the entered code is
        // wrong every time.
        var wrong = Server.LastCode("13800000003") == "111111" ? "222222" : "111111";
        page.Find(".mud-dialog input.mud-input-slot").Input(wrong);
        page.Find(".mud-dialog form").Submit();
        page.WaitForAssertion(() => Assert.Contains("验证码错误或已过期。", page.Markup), TimeSpan.FromSeconds(5));
        // A refused code stores no token.
        Assert.False(Storage.Items.ContainsKey("secure:token"));
    }

    [Fact]
    public void SignInByEmail()
    {
        var page = OpenLoginDialog();
        // The second tab switches the dialog to email sign-in.
        page.FindAll(".mud-dialog .mud-tab")[1].Click();
        page.WaitForAssertion(() => Assert.Contains("邮箱地址", page.Markup));
        page.Find(".mud-dialog input[type=email]").Change("worker@example.com");
        Submit(page);
        page.WaitForAssertion(() => Assert.Contains("重发", page.Markup), TimeSpan.FromSeconds(5));
        page.Find(".mud-dialog input.mud-input-slot").Input(Server.LastCode("worker@example.com"));
        page.Find(".mud-dialog form").Submit();
        page.WaitForAssertion(() => Assert.True(Storage.Items.ContainsKey("secure:ticket")), TimeSpan.FromSeconds(5));
        Assert.Contains(((BunitNavigationManager)Nav).History, h => h.Uri == "http://localhost/piece");
        Assert.True(Storage.Items.ContainsKey("secure:token"));
    }

    [Fact]
    public async Task BreadcrumbLinksEachCrumbToItsOwnAddress()
    {
        await SignInAsync();
        // The breadcrumb is part of the layout, so the layout gets a desktop-sized window here.
        JSInterop.Setup<BrowserWindowSize>("mudResizeListener.getBrowserWindowSize").SetResult(new BrowserWindowSize { Width = 1280, Height = 900 });
        var page = RenderPage<About>();
        // Navigates after rendering. The breadcrumb follows the new address and links each path
        // prefix, with the first crumb pointing at the root.
        Nav.NavigateTo("salary/month/2025-01-01");
        page.WaitForAssertion(() => Assert.Equal(["/", "http://localhost/salary", "http://localhost/salary/month", "http://localhost/salary/month/2025-01-01"],
            page.FindAll(".mud-breadcrumbs a").Select(a => a.GetAttribute("href"))));
    }

    [Fact]
    public async Task ShellRestoresTheSessionAndLoadsTheSettings()
    {
        await SignInAsync();
        var page = RenderPage<About>();
        var shell = page.FindComponent<Shared.Base.Shared.MainTemplete>().Instance;
        // The shell loads its settings asynchronously, so the test waits until they are present.
        page.WaitForAssertion(() => Assert.NotNull(shell.settings));
        Assert.Equal("1", shell.CurrentProductId);
        // Every menu entry is present as a link with its relative href.
        foreach (var link in new[] { "piece", "stock", "salary", "salary/month", "inventory", "reports/todaysproducts", "staff", "product", "group", "category", "settings", "subscription", "about" })
            Assert.NotNull(page.Find($"a[href='{link}']"));
        Assert.Contains("易格计件", page.Markup);
        // A dotted three-part version number appears in the markup.
        Assert.Matches(@"\d+\.\d+\.\d+", page.Markup);
    }

    [Fact]
    public async Task ShareButtonSharesTheCurrentPage()
    {
        await SignInAsync();
        Nav.NavigateTo("about");
        var page = RenderPage<About>();
        // Share passes the current absolute address to JS open.
        page.FindComponent<Shared.Base.Shared.MyComponents.MyShareButton>().Find("button").Click();
        page.WaitForAssertion(() => Assert.Contains(JSInterop.Invocations, i => i.Identifier == "open" && (string?)i.Arguments[0] == "http://localhost/about"));
    }

    [Fact]
    public async Task SignOutClearsTokenAndTicket()
    {
        await SignInAsync();
        // Logout sends the browser to the root and clears both storage keys and the client's
        // Authorization header.
        Nav.NavigateTo("logout");
        var page = RenderPage<Logout>();
        page.WaitForAssertion(() => Assert.Equal("http://localhost/", Nav.Uri));
        Assert.False(Storage.Items.ContainsKey("secure:token"));
        Assert.False(Storage.Items.ContainsKey("secure:ticket"));
        Assert.Null(Client.DefaultRequestHeaders.Authorization);
    }

    [Fact]
    public void PrivacyDocumentShowsAndDisagreeLeaves()
    {
        Nav.NavigateTo("privacy/1");
        var page = RenderPage<PrivacyDialog>(("flag", 1));
        page.WaitForAssertion(() => Assert.Contains("隐私政策", page.Markup));
        page.WaitForAssertion(() => Assert.Contains("不会提供给第三方", page.Markup));
        // Disagreeing goes to the leave page with the privacy address escaped in its ReturnUrl.
        page.FindAll("button").First(b => b.TextContent.Contains("不同意")).Click();
        Assert.Equal("http://localhost/leave?ReturnUrl=privacy%2F1", Nav.Uri);

        // The leave page is rendered on its own, outside the layout, and its stay button returns
        // to the privacy address.
        var leave = Render<Leave>();
        leave.FindAll("button").First(b => b.TextContent.Contains("我再看看")).Click();
        leave.WaitForAssertion(() => Assert.Equal("http://localhost/privacy/1", Nav.Uri));
    }

    [Fact]
    public async Task ExpiredTokenIsRenewedFromTheTicket()
    {
        await SignInAsync();
        var page = RenderPage<About>();
        page.WaitForAssertion(() => Assert.NotNull(page.FindComponent<Shared.Base.Shared.MainTemplete>().Instance.settings));
        // Swaps in a bearer token the server rejects. The GET must still succeed by renewing from
        // the stored ticket, which leaves a different token on the client.
        Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", "expired");
        var settings = await Services.GetRequiredService<IHttpClient>().GetAsync<Settings>("evtano/settings/1");
        Assert.NotNull(settings);
        Assert.NotEqual("expired", Client.DefaultRequestHeaders.Authorization!.Parameter);
    }
}
