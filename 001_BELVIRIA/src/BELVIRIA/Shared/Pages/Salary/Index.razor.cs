/*
 * A Blazor page at /salary, with an optional date, that builds its markup by hand through
 * RenderTreeBuilder: a MudBlazor stack holding a toolbar (search box and date picker) and a table
 * of per-staff salary rows with a footer total. Each time parameters are set, hander fetches that
 * date's list through the injected IHttpClient, and closing the date picker fetches again. The
 * search text is shared state: the table filter and the name highlighter both read it on every
 * render. The loading flag stops fetches from overlapping and drives the table's loading display.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using MudBlazor;
using System.Net.Http.Json;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;
using BELVIRIA.Shared.Base.Shared.MyComponents;

namespace BELVIRIA.Shared.Pages.Salary;
[Route("/salary/{dt:datetime?}")]
public class Index : ComponentBase
{
    private const string SearchIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";

    [Inject]
    private IHttpClient _http { get; set; } = default!;

    /// <summary>
    /// Also written by the date picker's DateChanged, so between fetches it holds the user's pick,
    /// not just the route value.
    /// </summary>
    [Parameter] public DateTime? dt { get; set; } = DateTime.Today;

    private string searchString1 = "";
    /// <summary>
    /// Null before the first response and while a reload runs; the table and the footer total both
    /// receive it in that state.
    /// </summary>
    IList<SalaryClass> Salarys;

    /// <summary>
    /// Written only through the setter handed to MyDisposableService in hander; read by the guard
    /// there and passed to the table.
    /// </summary>
    private bool loading;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers are fixed literals so the renderer can match frames by source
        // position when it diffs one render against the next.
        builder.OpenComponent<MudStack>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(stack =>
        {
            BuildToolBar(stack);
            BuildTable(stack);
        }));
        builder.CloseComponent();
    }

    private void BuildToolBar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudToolBar>(2);
        builder.AddComponentParameter(3, "WrapContent", true);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(toolBar =>
        {
            toolBar.OpenComponent<MudTextField<string>>(5);
            toolBar.AddComponentParameter(6, "Placeholder", "查找");
            toolBar.AddComponentParameter(7, "Adornment", Adornment.Start);
            toolBar.AddComponentParameter(8, "AdornmentIcon", SearchIcon);
            toolBar.AddComponentParameter(9, "IconSize", Size.Medium);
            toolBar.AddComponentParameter(10, "Class", "mt-0");
            toolBar.AddComponentParameter(11, "Value", searchString1);
            // Storing the text through an EventCallback re-renders this page, so the filter and
            // the highlighter pick up the new search string.
            toolBar.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, value => searchString1 = value));
            toolBar.CloseComponent();

            toolBar.OpenComponent<MudDatePicker>(14);
            // By the time the picker closes, DateChanged has already stored the new date in dt, so
            // hander fetches for that date.
            toolBar.AddComponentParameter(15, "PickerClosed", EventCallback.Factory.Create(this, new Func<Task>(hander)));
            toolBar.AddComponentParameter(16, "Date", dt);
            toolBar.AddComponentParameter(17, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => dt = value));
            toolBar.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MyMudTable<SalaryClass>>(19);
        builder.AddComponentParameter(20, "Title", "日工资");
        builder.AddComponentParameter(21, "Items", Salarys);
        builder.AddComponentParameter(22, "Loading", loading);
        // FilterFunc1 reads searchString1 each time it is called, so it needs no new delegate when
        // the text changes.
        builder.AddComponentParameter(23, "Filter", new Func<SalaryClass, bool>(FilterFunc1));
        builder.AddComponentParameter(24, "Dense", false);
        builder.AddComponentParameter(25, "HeaderContent", (RenderFragment)BuildHeader);
        builder.AddComponentParameter(46, "RowTemplate", (RenderFragment<SalaryClass>)(item => row => BuildRow(row, item)));
        builder.AddComponentParameter(64, "FooterContent", (RenderFragment)BuildFooter);
        builder.CloseComponent();
    }

    private void BuildHeader(RenderTreeBuilder header)
    {
        header.OpenComponent<MudTh>(26);
        header.AddAttribute(27, "ChildContent", (RenderFragment)(th =>
        {
            th.OpenComponent<MudTableSortLabel<SalaryClass>>(28);
            // GetValueOrDefault makes a null StaffID sort as 0.
            th.AddComponentParameter(29, "SortBy", new Func<SalaryClass, object>(x => x.StaffID.GetValueOrDefault()));
            th.AddAttribute(30, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(31, " 编号 ")));
            th.CloseComponent();
        }));
        header.CloseComponent();

        header.OpenComponent<MudTh>(33);
        header.AddAttribute(34, "ChildContent", (RenderFragment)(th =>
        {
            th.OpenComponent<MudTableSortLabel<SalaryClass>>(35);
            th.AddComponentParameter(36, "SortBy", new Func<SalaryClass, object>(x => x.StaffName));
            th.AddAttribute(37, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(38, " 名字 ")));
            th.CloseComponent();
        }));
        header.CloseComponent();

        header.OpenComponent<MudTh>(40);
        header.AddAttribute(41, "ChildContent", (RenderFragment)(th =>
        {
            th.OpenComponent<MudTableSortLabel<SalaryClass>>(42);
            th.AddComponentParameter(43, "SortBy", new Func<SalaryClass, object>(x => x.Subtotal.GetValueOrDefault()));
            th.AddAttribute(44, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(45, " 小计 ")));
            th.CloseComponent();
        }));
        header.CloseComponent();
    }

    private void BuildRow(RenderTreeBuilder row, SalaryClass item)
    {
        row.OpenComponent<MudTd>(47);
        row.AddComponentParameter(48, "DataLabel", "编号");
        row.AddAttribute(49, "ChildContent", (RenderFragment)(td => td.AddContent(50, item.StaffID)));
        row.CloseComponent();

        row.OpenComponent<MudTd>(52);
        row.AddComponentParameter(53, "DataLabel", "名字");
        row.AddAttribute(54, "ChildContent", (RenderFragment)(td =>
        {
            td.OpenComponent<MudHighlighter>(55);
            td.AddComponentParameter(56, "HighlightedText", searchString1);
            td.AddComponentParameter(57, "Text", item.StaffName);
            td.CloseComponent();
        }));
        row.CloseComponent();

        row.OpenComponent<MudTd>(59);
        row.AddComponentParameter(60, "DataLabel", "小计");
        row.AddAttribute(61, "ChildContent", (RenderFragment)(td =>
        {
            td.OpenComponent<MyPrice>(62);
            td.AddComponentParameter(63, "num", item.Subtotal);
            td.CloseComponent();
        }));
        row.CloseComponent();
    }

    private void BuildFooter(RenderTreeBuilder footer)
    {
        footer.OpenComponent<MudTh>(65);
        // Spanning two columns puts the label under ID and name, so the total lines up with the
        // subtotal column.
        footer.AddAttribute(66, "colspan", "2");
        footer.AddAttribute(67, "ChildContent", (RenderFragment)(th => th.AddMarkupContent(68, "总计")));
        footer.CloseComponent();

        footer.OpenComponent<MudTh>(70);
        footer.AddAttribute(71, "ChildContent", (RenderFragment)(th =>
        {
            // Sums every loaded row, not only the rows the filter shows, and Sum on decimal? skips
            // nulls: subtotals 100, null and 50 give 150. A null list gives 0.
            decimal? total = Salarys != null ? Salarys.Sum(s => s.Subtotal) : 0m;
            th.OpenComponent<MyPrice>(72);
            th.AddComponentParameter(73, "num", total);
            th.CloseComponent();
        }));
        footer.CloseComponent();
    }

    protected override async Task OnParametersSetAsync()
    {
        // The date in the address is loaded, today when the address has none.
        dt ??= DateTime.Today;
        // If a fetch is already running, hander returns at once and this parameter change loads
        // nothing.
        await hander();
    }

    private async Task hander()
    {
        // Stops a second request from starting while the first is still awaited.
        if (loading)
        {
            return;
        }
        // The using disposes the service when the method ends, including when GetAsync throws.
        using var _ = new MyDisposableService(value => loading = value);
        // Cleared before the await, so the table shows no rows from the previous date while the
        // new request runs.
        Salarys = null;
        // Only the date part goes into the query, as year-month-day; the time of day is dropped.
        Salarys = await _http.GetAsync<List<SalaryClass>>($"evtano/salary?dt={dt:yyyy-MM-dd}");
    }
    private bool FilterFunc1(SalaryClass element) => FilterFunc(element, searchString1);

    /// <summary>
    /// First a case-insensitive match on the name, then a case-sensitive match on "name ID", which
    /// allows searching by ID. With search "7", name "Ann" and ID 17, the first test fails, but
    /// "Ann 17" contains "7", so the row is kept.
    /// </summary>
    private bool FilterFunc(SalaryClass element, string searchString)
    {
        // An empty or whitespace-only search keeps every row.
        if (string.IsNullOrWhiteSpace(searchString))
            return true;
        if (element.StaffName.Contains(searchString, StringComparison.OrdinalIgnoreCase))
            return true;
        if ($"{element.StaffName} {element.StaffID}".Contains(searchString))
            return true;
        return false;
    }
}
