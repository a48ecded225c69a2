/*
 * Exercises the staff pages and the settings page in bUnit against the in-process server's
 * database. SeedAsync writes two extra groups and three workers straight into the database, sets
 * the master flag on settings row 1, and copies the group list into the client's memory cache,
 * where the staff form reads it. It signs in only after all of that. Staff tests wait for the
 * three rows, then check markup, navigation and stored rows. Settings tests toggle the overtime
 * plan and master mode and check that the shell's shared settings change only after a save that
 * succeeds.
 */
using BELVIRIA.Shared.Base.Shared;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Statics;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Tests.Harness;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using StaffList = BELVIRIA.Shared.Pages.Staff.Index;
using StaffAdd = BELVIRIA.Shared.Pages.Staff.Add;
using StaffEdit = BELVIRIA.Shared.Pages.Staff.Edit;
using SettingsPage = BELVIRIA.Shared.Pages.Settings.Index;

namespace BELVIRIA.Tests;

/// <summary>
/// Staff list, add, edit and delete, and the settings page (overtime plan and master piece-work).
/// </summary>
public class StaffTests : AppTest
{

    /// <summary>Seeds two groups beside group 1 and three workers, and signs in.</summary>
    async Task<(int Sewing, int Cutting)> SeedAsync(bool masters = false)
    {
        // The groups are saved first so their generated ids exist for the staff rows below.
        var ids = Server.Data(db =>
        {
            var sewing = new Group { Name = "缝纫组" };
            var cutting = new Group { Name = "裁剪组" };
            db.Groups.AddRange(sewing, cutting);
            db.SaveChanges();
            db.Staffs.AddRange(
                new Staff { Name = "张三", StaffID = 7, Tel = "13900000007", Salary = 1500m, GroupId = sewing.Id, IsTechnical = true },
                new Staff { Name = "李四", StaffID = 8, Tel = "13900000008", Salary = 1200m, GroupId = cutting.Id },
                new Staff { Name = "王五", StaffID = 9, GroupId = 1 });
            // Settings row 1 takes the masters argument, which decides whether the list shows the
            // master column.
            db.Settings.Find(1)!.IsShifu = masters;
            db.SaveChanges();
            return (sewing.Id, cutting.Id);
        });
        // The group pages keep the group list in the client's cache; the staff form reads it there.
        var groups = Server.Data(db => db.Groups.AsNoTracking().ToList());
        // Stored under the evtano/group key, which is where the staff form looks for groups.
        Services.GetRequiredService<IHttpClient>().SetMemoryCache<IList<Group>>(groups, "evtano/group");
        await SignInAsync();
        return ids;
    }

    /// <summary>
    /// Gives the whole text of each body row, one entry per row.
    /// </summary>
    static string[] Rows(IRenderedComponent<MainLayout> page) =>
        page.FindAll("tbody tr").Select(r => r.TextContent).ToArray();

    [Fact]
    public async Task ListShowsStaffWithGroupsPhonesAndMasters()
    {
        await SeedAsync(masters: true);
        var page = RenderPage<StaffList>();
        page.WaitForAssertion(() => Assert.Equal(3, Rows(page).Length), TimeSpan.FromSeconds(5));
        var zhang = page.FindAll("tbody tr").Single(r => r.TextContent.Contains("张三"));
        Assert.Contains("7", zhang.TextContent);
        Assert.Contains("缝纫组", zhang.TextContent);
        // A salary of 1500 is shown with a thousands separator and two decimals.
        Assert.Contains("1,500.00", zhang.TextContent);
        // A phone number renders as a tel: link; the worker without one gets no such link.
        Assert.NotNull(zhang.QuerySelector("a[href='tel:13900000007']"));
        Assert.Contains("师傅", page.Find("thead").TextContent);
        // IsTechnical shows as the ticked checkbox in the master column.
        Assert.True(zhang.QuerySelector("input[type=checkbox]")!.HasAttribute("checked"));
        Assert.Null(page.FindAll("tbody tr").Single(r => r.TextContent.Contains("王五")).QuerySelector("a[href^='tel:']"));
    }

    [Fact]
    public async Task MasterColumnIsHiddenWithoutMasterMode()
    {
        await SeedAsync();
        var page = RenderPage<StaffList>();
        page.WaitForAssertion(() => Assert.Equal(3, Rows(page).Length), TimeSpan.FromSeconds(5));
        Assert.DoesNotContain("师傅", page.Find("thead").TextContent);
    }

    [Fact]
    public async Task SearchFindsByNameGroupAndPhone()
    {
        await SeedAsync();
        var page = RenderPage<StaffList>();
        page.WaitForAssertion(() => Assert.Equal(3, Rows(page).Length), TimeSpan.FromSeconds(5));
        void Search(string text) => page.Find("input[type=search]").Change(text);

        Search("裁剪");
        page.WaitForAssertion(() => Assert.Contains("李四", Assert.Single(Rows(page))));
        Search("张三");
        page.WaitForAssertion(() => Assert.Contains("张三", Assert.Single(Rows(page))));
        // 0008 is part of the second seeded worker's phone number, so the search also matches
        // phone numbers, just as 裁剪 matched a group name.
        Search("0008");
        page.WaitForAssertion(() => Assert.Contains("李四", Assert.Single(Rows(page))));
    }

    [Fact]
    public async Task DeleteRemovesTheWorker()
    {
        await SeedAsync();
        var page = RenderPage<StaffList>();
        page.WaitForAssertion(() => Assert.Equal(3, Rows(page).Length), TimeSpan.FromSeconds(5));
        var row = page.FindAll("tbody tr").Single(r => r.TextContent.Contains("李四"));
        // The row's last button opens the delete confirmation.
        row.QuerySelectorAll("button").Last().Click();
        page.WaitForElement(".mud-dialog");
        page.FindAll(".mud-dialog button").Single(b => b.TextContent.Contains("删除")).Click();
        page.WaitForAssertion(() => Assert.Equal(2, Rows(page).Length), TimeSpan.FromSeconds(5));
        Assert.DoesNotContain(Rows(page), r => r.Contains("李四"));
        Assert.False(Server.Data(db => db.Staffs.Any(s => s.Name == "李四")));
    }

    /// <summary>
    /// Opens the select with a mouse-down on its slot. It then retries until the popover list has
    /// rendered and clicks the single item containing the name.
    /// </summary>
    static void PickGroup(IRenderedComponent<MainLayout> page, string name)
    {
        page.Find(".mud-select .mud-input-slot").MouseDown();
        page.WaitForAssertion(() => page.FindAll(".mud-popover-provider .mud-list-item").Single(i => i.TextContent.Contains(name)).Click());
    }

    [Fact]
    public async Task AddStaffSavesAndReturnsToTheList()
    {
        var (_, cutting) = await SeedAsync(masters: true);
        Nav.NavigateTo("staff/add");
        var page = RenderPage<StaffAdd>();
        page.WaitForElement("form");
        // Inputs are taken by position: 0 is the name and 1 the staff number, and after the group
        // is picked, 3 and 4 are salary and phone, as the saved row below confirms.
        var inputs = page.FindAll("form input.mud-input-slot");
        inputs[0].Input("赵六");
        inputs[1].Change("12");
        PickGroup(page, "裁剪组");
        page.WaitForAssertion(() => Assert.Equal("裁剪组", page.Find(".mud-select input").GetAttribute("value")));
        page.FindAll("form input.mud-input-slot")[3].Change("1800");
        page.FindAll("form input.mud-input-slot")[4].Change("13900000012");
        // The checkbox sets IsTechnical, which is visible because this seed turns master mode on.
        page.Find("form input[type=checkbox]").Change(true);
        page.Find("form").Submit();

        page.WaitForAssertion(() => Assert.Equal("http://localhost/staff", Nav.Uri), TimeSpan.FromSeconds(5));
        var saved = Server.Data(db => db.Staffs.Single(s => s.Name == "赵六"));
        Assert.Equal((12, cutting, 1800m, "13900000012", true), (saved.StaffID!.Value, saved.GroupId, saved.Salary, saved.Tel, saved.IsTechnical));
    }

    [Fact]
    public async Task AddRefusesADuplicateNameAndStays()
    {
        await SeedAsync();
        Nav.NavigateTo("staff/add");
        var page = RenderPage<StaffAdd>();
        page.WaitForElement("form");
        page.Find("form input.mud-input-slot").Input("张三");
        page.Find("form").Submit();
        // The duplicate message shows and the address stays on staff/add.
        page.WaitForAssertion(() => Assert.Contains(MySettings.DuplicationString, page.Markup), TimeSpan.FromSeconds(5));
        Assert.Equal("http://localhost/staff/add", Nav.Uri);
        Assert.Equal(1, Server.Data(db => db.Staffs.Count(s => s.Name == "张三")));
    }

    [Fact]
    public async Task StaffApiRefusesAnUnknownGroupAndMissingStaff()
    {
        await SeedAsync();
        var page = RenderPage<StaffList>();
        page.WaitForAssertion(() => Assert.Equal(3, Rows(page).Length), TimeSpan.FromSeconds(5));
        var http = Services.GetRequiredService<IHttpClient>();
        // Calls the API directly: group 99 does not exist, and id 999 matches no worker for either
        // the update or the delete.
        Assert.Equal("分组不能为空", (await http.PostAsync("evtano/staff/create", new Staff { Name = "孤", GroupId = 99 }))!.ErrMsg);
        Assert.Equal(MySettings.NodataString, (await http.PutAsync("evtano/staff/999", new Staff { Name = "无", GroupId = 1 }))!.ErrMsg);
        Assert.Equal(MySettings.NodataString, (await http.DeleteAsync("evtano/staff/999"))!.ErrMsg);
    }

    [Fact]
    public async Task EditChangesTheWorker()
    {
        var (sewing, _) = await SeedAsync();
        var id = Server.Data(db => db.Staffs.Single(s => s.Name == "李四").Id);
        Nav.NavigateTo($"staff/edit/{id}");
        var page = RenderPage<StaffEdit>(("id", id));
        // Waits until the form has filled with the loaded name.
        page.WaitForAssertion(() => Assert.Equal("李四", page.Find("form input.mud-input-slot").GetAttribute("value")), TimeSpan.FromSeconds(5));
        Assert.Contains("分组的意思是相同组人员工资平均计算", page.Markup);
        page.Find("form input.mud-input-slot").Input("李四海");
        PickGroup(page, "缝纫组");
        page.Find("form").Submit();

        page.WaitForAssertion(() => Assert.Equal("http://localhost/staff", Nav.Uri), TimeSpan.FromSeconds(5));
        var saved = Server.Data(db => db.Staffs.Single(s => s.Id == id));
        // The salary of 1200 comes through the edit unchanged.
        Assert.Equal(("李四海", sewing, 1200m), (saved.Name, saved.GroupId, saved.Salary));
    }

    IRenderedComponent<MainLayout> OpenSettings()
    {
        var page = RenderPage<SettingsPage>();
        page.WaitForElement("form");
        return page;
    }

    [Fact]
    public async Task SettingsSaveOvertimeAndMasterModeForEveryPage()
    {
        await SignInAsync();
        var page = OpenSettings();
        var shell = page.FindComponent<MainTemplete>().Instance;
        var boxes = page.FindAll("form input[type=checkbox]");
        // The first checkbox turns on overtime, which enables the number field.
        boxes[0].Change(true);
        page.WaitForAssertion(() => Assert.False(page.Find(".mud-input-number-control input").HasAttribute("disabled")));
        // Blur commits the value. With the add plan, the preview on a 10.00 price reads 10 + 0.30
        // = 10.30.
        page.Find(".mud-input-number-control input").Change("0.30");
        page.Find(".mud-input-number-control input").Blur();
        page.WaitForAssertion(() => Assert.Contains("单价为 10.30", page.Markup));
        // The default overtime start of 18:00 is shown.
        Assert.Contains("18:00", page.Markup);
        // The second checkbox is master mode.
        page.FindAll("form input[type=checkbox]")[1].Change(true);
        // Nothing reaches the shared settings before the save.
        Assert.False(shell.settings!.IsUseOverTime || shell.settings.IsShifu);
        page.Find("form").Submit();

        // The shell's settings switch only once the save has gone through.
        page.WaitForAssertion(() => Assert.True(shell.settings!.IsShifu), TimeSpan.FromSeconds(5));
        var saved = Server.Data(db => db.Settings.Single());
        Assert.Equal((true, new TimeOnly(18, 0), Settings.OverTimePlanOptions.add, 0.30m, true),
            (saved.IsUseOverTime, saved.OverTimeStart, saved.Overtimeplan, saved.OverTimePlanNum, saved.IsShifu));
        // OverTimePrice on a 10.00 price at 19:00 today, after the 18:00 start, adds 0.30.
        Assert.Equal(10.30m, shell.settings!.OverTimePrice(10m, DateTime.Today.AddHours(19)));

        // A second save in the same visit is not refused.
        page.FindAll("form input[type=checkbox]")[1].Change(false);
        page.Find("form").Submit();
        page.WaitForAssertion(() => Assert.False(shell.settings!.IsShifu), TimeSpan.FromSeconds(5));
        Assert.False(Server.Data(db => db.Settings.Single().IsShifu));
    }

    [Fact]
    public async Task PercentPlanTakesAFraction()
    {
        await SignInAsync();
        var page = OpenSettings();
        page.FindAll("form input[type=checkbox]")[0].Change(true);
        page.Find(".mud-select .mud-input-slot").MouseDown();
        // Switches the plan to percent through the select's popover list.
        page.WaitForAssertion(() => page.FindAll(".mud-popover-provider .mud-list-item").Single(i => i.TextContent.Contains("百分比")).Click());
        page.WaitForAssertion(() => Assert.Contains("注意百分之10的小数形式为0.1", page.Markup));
        page.Find(".mud-input-number-control input").Change("0.1");
        page.Find(".mud-input-number-control input").Blur();
        // Entered as a fraction, 0.1 on the 10.00 preview gives 10 × 1.1 = 11.00.
        page.WaitForAssertion(() => Assert.Contains("单价为 11.00", page.Markup));
        page.Find("form").Submit();
        page.WaitForAssertion(() => Assert.Equal(0.1m, Server.Data(db => db.Settings.Single().OverTimePlanNum)), TimeSpan.FromSeconds(5));
        Assert.Equal(Settings.OverTimePlanOptions.percent, Server.Data(db => db.Settings.Single().Overtimeplan));
    }

    [Fact]
    public async Task FailedSaveLeavesTheSharedSettings()
    {
        await SignInAsync();
        // A SQLite trigger aborts every update to Settings, so the save fails in the database.
        Server.Data(db => db.Database.ExecuteSqlRaw("CREATE TRIGGER refuse BEFORE UPDATE ON Settings BEGIN SELECT RAISE(ABORT, 'refused'); END"));
        var page = OpenSettings();
        var shell = page.FindComponent<MainTemplete>().Instance;
        page.FindAll("form input[type=checkbox]")[1].Change(true);
        page.Find("form").Submit();
        // The page reports the failure with the same message it uses for constraint failures.
        page.WaitForAssertion(() => Assert.Contains(MySettings.ForeignkeyFailsString, page.Markup), TimeSpan.FromSeconds(5));
        // Neither the shell's copy of the settings nor the stored row has changed.
        Assert.False(shell.settings!.IsShifu);
        Assert.False(Server.Data(db => db.Settings.Single().IsShifu));
    }
}
