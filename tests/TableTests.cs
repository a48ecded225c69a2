/*
 * Tests for the shared table and chart menus render MyMudTable or MyChartComponent inside the
 * signed-in shell. Each test sets up bUnit's JavaScript interop results, opens a toolbar menu
 * through ClickMenu and checks the recorded interop calls: file generation for CSV, element
 * capture for images, printing by element id, and opening the returned address. The table-mode
 * tests read and write the layout choice in browser storage under the table's id and re-render to
 * check that the stored choice is read back.
 */
using System.Text;
using BELVIRIA.Shared.Base.Shared.MyComponents;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Statics;
using BELVIRIA.Tests.Harness;
using Bunit;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace BELVIRIA.Tests;

/// <summary>
/// Every table's menu (capture, CSV, print) and table mode, and the chart's capture and print.
/// MyMudTable is rendered inside the shell as a list page renders it.
/// </summary>
public class TableTests : AppTest
{
    /// <summary>
    /// Piece's full type name with the dots replaced by underscores. The table uses it as its
    /// element id, its print argument and its storage key when no uniqueId is passed.
    /// </summary>
    const string TableId = "BELVIRIA_Shared_Models_DB_Piece";

    /// <summary>
    /// The second name contains double quotes to exercise CSV quoting. The groups differ so the
    /// single column shows both True and False.
    /// </summary>
    static readonly List<Piece> Pieces =
    [
        new() { Id = 1, ProductId = 3, StaffName = "张三", Group = "单算", Quantity = 12, Price = 1.5m, Oprator = "管理员" },
        new() { Id = 2, ProductId = 4, StaffName = "李\"四\"", Group = "甲组", Quantity = 8, Price = 2m, Oprator = "管理员" },
    ];

    static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Caches the sign-in so a test that renders the table several times signs in only once.
    /// </summary>
    Task? signIn;

    async Task<IRenderedComponent<Shared.Base.Shared.MainLayout>> RenderTable(IEnumerable<Piece>? items, string? uniqueId = null)
    {
        // ??= keeps the first sign-in task, and awaiting it again on later renders returns at
        // once.
        await (signIn ??= SignInAsync());
        var parameters = new List<(string, object?)>
        {
            ("Items", items),
            ("Title", "计件明细"),
            ("HeaderContent", (RenderFragment)(b => b.AddMarkupContent(0, "<th>姓名</th><th>数量</th>"))),
            ("RowTemplate", (RenderFragment<Piece>)(p => b => b.AddMarkupContent(0, $"<td>{p.StaffName}</td><td>{p.Quantity}</td>"))),
        };
        // Passed only when given, so otherwise the table falls back to its type-derived id.
        if (uniqueId is not null)
            parameters.Add(("uniqueId", uniqueId));
        var page = RenderPage<MyMudTable<Piece>>(parameters.ToArray());
        page.WaitForElement(".mud-table-toolbar", Wait);
        return page;
    }

    /// <summary>Opens the toolbar menu and clicks its item: 0 capture, 1 CSV, 2 print.</summary>
    static void ClickMenu(IRenderedComponent<Shared.Base.Shared.MainLayout> page, int item, string scope = ".mud-table-toolbar")
    {
        // Opens the menu only when no open popover lists items, so a second click does not close a
        // menu that is already open.
        if (page.FindAll(".mud-popover-open .mud-list-item").Count == 0)
            page.Find($"{scope} .mud-menu button").Click();
        page.WaitForAssertion(() => Assert.True(page.FindAll(".mud-popover-open .mud-list-item").Count > item));
        // Found and clicked in one go, so no re-render slips in between.
        page.InvokeAsync(() => page.FindAll(".mud-popover-open .mud-list-item")[item].QuerySelector("button")!.Click()).Wait();
    }

    [Fact]
    public async Task CsvExportHasTheRowsUnderTheirDisplayNamesAndIsOpened()
    {
        // The capture-free CSV path returns this address, which the test then expects to be
        // opened.
        JSInterop.Setup<string>("generatefile", _ => true).SetResult("blob:csv");
        var page = await RenderTable(Pieces);
        page.WaitForAssertion(() => Assert.Contains("张三", page.Markup));

        ClickMenu(page, 1);

        page.WaitForAssertion(() => JSInterop.VerifyInvoke("generatefile"));
        var call = JSInterop.VerifyInvoke("generatefile");
        // The arguments are the file name (fourteen digits then .csv), the Base64 content and the
        // MIME type.
        Assert.Matches(@"^\d{14}\.csv$", (string)call.Arguments[0]!);
        Assert.Equal("text/csv", call.Arguments[2]);
        var bytes = Convert.FromBase64String((string)call.Arguments[1]!);
        // Led by the byte-order mark, so spreadsheet programs read the Chinese text as UTF-8.
        Assert.Equal(Encoding.UTF8.Preamble.ToArray(), bytes[..3]);
        // After the three-byte mark, the trailing newline is trimmed and the text is split into
        // the header plus one line per piece.
        var lines = Encoding.UTF8.GetString(bytes[3..]).TrimEnd().Split(Environment.NewLine);
        Assert.Equal("产品Id,产品名称,数量,单价,师傅单价,编号,单算,姓名,师傅姓名,分组,时间,Id,操作人,操作时间", lines[0]);
        Assert.Equal(3, lines.Length);
        // Every value is quoted. Unset fields export as empty or 0, and the single column is True
        // for 单算.
        Assert.StartsWith("\"3\",\"\",\"12\",\"1.5\",\"0\",\"\",\"True\",\"张三\",\"\",\"单算\",", lines[1]);
        // A quote inside a value is doubled; a group other than 单算 is not single.
        Assert.StartsWith("\"4\",\"\",\"8\",\"2\",\"0\",\"\",\"False\",\"李\"\"四\"\"\",\"\",\"甲组\",", lines[2]);
        // The row ends with Id, operator and the timestamp in its default string form.
        Assert.EndsWith($",\"2\",\"管理员\",\"{Pieces[1].Timestamp}\"", lines[2]);

        // The launcher is asked first, and in the browser it opens the address.
        page.WaitForAssertion(() => Assert.Equal(["blob:csv", "_blank"], JSInterop.VerifyInvoke("open").Arguments));
    }

    [Fact]
    public async Task PrintPrintsTheTableByItsId()
    {
        var page = await RenderTable(Pieces);
        // Without a uniqueId, the table's element id is TableId.
        Assert.NotNull(page.Find($"#{TableId}"));

        ClickMenu(page, 2);

        // Print passes only that element id.
        page.WaitForAssertion(() => Assert.Equal([TableId], JSInterop.VerifyInvoke("printCurrentTable").Arguments));
    }

    [Fact]
    public async Task CaptureDrawsTheTableWithoutTheIgnoredCellsAndOpensTheImage()
    {
        JSInterop.Setup<string>("captureelement", _ => true).SetResult("blob:png");
        var page = await RenderTable(Pieces, "pieces");

        ClickMenu(page, 0);

        page.WaitForAssertion(() => JSInterop.VerifyInvoke("captureelement"));
        var call = JSInterop.VerifyInvoke("captureelement");
        // The arguments are the element id (uniqueId), the id of the part to leave out, and a file
        // name made of the title followed by fourteen digits and .png.
        Assert.Equal("pieces", call.Arguments[0]);
        Assert.Equal(MySettings.CaptureIgnoredElementId, call.Arguments[1]);
        Assert.Matches(@"^计件明细\d{14}\.png$", (string)call.Arguments[2]!);
        Assert.NotNull(page.Find("#pieces"));
        page.WaitForAssertion(() => Assert.Equal(["blob:png", "_blank"], JSInterop.VerifyInvoke("open").Arguments));
    }

    [Fact]
    public async Task AnImageNothingCanOpenIsReported()
    {
        // An element the script cannot find answers no address; launcher, share and browser all fail.
        JSInterop.Setup<string>("captureelement", _ => true).SetResult("");
        var page = await RenderTable(Pieces);

        ClickMenu(page, 0);

        page.WaitForAssertion(() => Assert.Contains("无法打开文件", page.Markup));
        // An empty address is never passed to open; the page reports the failure instead.
        Assert.Empty(JSInterop.Invocations["open"]);
    }

    [Fact]
    public async Task TableModeKeepsTheTableLayoutAndIsRememberedPerTable()
    {
        var page = await RenderTable(Pieces);
        // The default layout carries mud-xs-table; the switch turns on table mode, which drops
        // that class.
        Assert.Contains("mud-xs-table", page.Find($"#{TableId}").ClassName);

        page.Find(".mud-switch input").Change(true);

        page.WaitForAssertion(() => Assert.DoesNotContain("mud-xs-table", page.Find($"#{TableId}").ClassName));
        // The mode is stored as JSON under the table's id.
        Assert.Contains("\"TableMode\":true", Storage.Items[TableId]);

        // After a reload the table reads its own key; a table with another id keeps the default.
        await DisposeComponentsAsync();
        // A fresh render reads the stored mode, so both the layout and the switch come back in
        // table mode.
        page = await RenderTable(Pieces);
        page.WaitForAssertion(() => Assert.DoesNotContain("mud-xs-table", page.Find($"#{TableId}").ClassName));
        Assert.True(page.FindComponent<MudSwitch<bool>>().Instance.Value);
        await DisposeComponentsAsync();
        // Id "other" has no stored entry, so it keeps the default layout.
        page = await RenderTable(Pieces, "other");
        Assert.Contains("mud-xs-table", page.Find("#other").ClassName);
    }

    [Fact]
    public async Task TheLoadingSkeletonFollowsTheRememberedTableMode()
    {
        // Storage is filled before rendering, so the first render already reads table mode.
        Storage.Items[TableId] = "{\"TableMode\":true}";
        // Null items keep the table loading, which shows skeleton rows.
        var page = await RenderTable(null);

        page.WaitForAssertion(() => Assert.DoesNotContain("mud-xs-table", page.Find(".mud-table").ClassName));
        Assert.NotEmpty(page.FindAll(".mud-skeleton"));
    }

    [Fact]
    public async Task ChartCaptureAndPrintUseItsElementId()
    {
        JSInterop.Setup<string>("captureelement", _ => true).SetResult("blob:chart");
        await SignInAsync();
        // A chart with two labels and their values.
        var page = RenderPage<MyChartComponent>(("labels", new[] { "上衣", "裤子" }), ("data", new double[] { 17, 8 }));
        // The chart's own toolbar, with the menu, is left out of the image.
        var chart = page.WaitForElement($"#{MySettings.CaptureIgnoredElementId} .mud-menu", Wait).Closest(".mud-paper")!;
        // The chart id must work in a CSS id selector, since ClickMenu and the capture both use
        // it.
        Assert.Matches(@"^[A-Za-z][\w-]*$", chart.Id);

        // Scoped to the chart's id so its own menu is opened.
        ClickMenu(page, 0, $"#{chart.Id}");
        page.WaitForAssertion(() => JSInterop.VerifyInvoke("captureelement"));
        var call = JSInterop.VerifyInvoke("captureelement");
        Assert.Equal(chart.Id, call.Arguments[0]);
        Assert.Equal(MySettings.CaptureIgnoredElementId, call.Arguments[1]);
        page.WaitForAssertion(() => Assert.Equal(["blob:chart", "_blank"], JSInterop.VerifyInvoke("open").Arguments));

        // In the chart menu, item 1 prints, whereas in the table menu item 1 is CSV.
        ClickMenu(page, 1, $"#{chart.Id}");
        page.WaitForAssertion(() => Assert.Equal([chart.Id], JSInterop.VerifyInvoke("printCurrentTable").Arguments));
    }
}
