/*
 * Turns a set of pieces into per-day quantity totals and shows them in a sortable table with a
 * grand-total footer, plus a full-screen chart dialog of the same totals. OnParametersSet rebuilds
 * productSls, the axis labels and the chart series whenever parameters arrive, and BuildRenderTree
 * only reads those fields. The toolbar button sets showChart and the dialog's VisibleChanged
 * writes it back on close, so that flag is the only state the UI changes by itself.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MudBlazor.Charts;
using BELVIRIA.Shared.Base.Shared;
using BELVIRIA.Shared.Base.Shared.MyComponents;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Services;

namespace BELVIRIA.Shared.Pages.Piece.Components;

public partial class ShowPieceCount : ComponentBase
{
    /// <summary>
    /// SVG markup passed as the Icon of the toolbar chart button.
    /// </summary>
    private const string ChartIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><rect height=\"11\" width=\"4\" x=\"4\" y=\"9\"/><rect height=\"7\" width=\"4\" x=\"16\" y=\"13\"/><rect height=\"16\" width=\"4\" x=\"10\" y=\"4\"/></g></g>";

    /// <summary>
    /// Every piece needs a DateTime, because the grouping reads DateTime!.Value, which throws when
    /// it has no value.
    /// </summary>
    [Parameter]
    public IEnumerable<Models.DB.Piece> pieces { get; set; } = null!;
    [Parameter]
    public bool loading { get; set; }
    [Parameter]
    public string? searchString1 { get; set; }
    /// <summary>
    /// Holds a deferred LINQ query, so the table, labels, series and footer each re-run the
    /// grouping over pieces when they enumerate it.
    /// </summary>
    private IEnumerable<ProductDateSl>? productSls;
    private string[] XAxisLabels = [];
    private List<ChartSeries> Series = [];
    private bool showChart;
    protected override void OnParametersSet()
    {
        if (pieces is not null)
        {
            // Groups by calendar day and sums quantities, ordered by ascending date. For example,
            // pieces of 5 and 2 on day 3 and of 4 on day 4 give the rows (day 3, 7) and (day 4,
            // 4).
            productSls = pieces.GroupBy(g => g.DateTime!.Value.Date).Select(s =>
            new ProductDateSl()
            {
                Date = (DateOnly.FromDateTime(s.Key)),
                Quantity = (s.Sum(c => c.Quantity))
            }).OrderBy(o => o.Date);
        }
        else
        {
            // With null pieces the next block is skipped, so XAxisLabels and Series keep their
            // previous values.
            productSls = null;
        }
        if (productSls is not null)
        {
            // Labels carry only the day of month, so days from different months show the same
            // label; their order matches productSls.
            XAxisLabels = productSls.Select(s => s.Date.Day.ToString()).ToArray();

            // A single series with one point per day, aligned with XAxisLabels through the same
            // ordering.
            Series =
            [
            new() { Name = "数量", Data = productSls.Select(s => (double)s.Quantity!.Value).ToArray() }
            ];
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Fragments reuse the outer numbering (6–8 here), which leaves gaps for the table
        // parameters at 5, 9, 23 and 34.
        RenderFragment toolBar = bar =>
        {
            bar.OpenComponent<MudIconButton>(6);
            bar.AddComponentParameter(7, "Icon", ChartIcon);
            // The button only opens the dialog; closing goes through VisibleChanged.
            bar.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showChart = true));
            bar.CloseComponent();
        };

        RenderFragment header = head =>
        {
            head.OpenComponent<MudTh>(10);
            head.AddComponentParameter(11, "ChildContent", (RenderFragment)(th =>
            {
                th.OpenComponent<MudTableSortLabel<ProductDateSl>>(12);
                // SortBy returns object, so the sort label compares boxed Date values.
                th.AddComponentParameter(13, "SortBy", new Func<ProductDateSl, object>(x => x.Date));
                th.AddComponentParameter(14, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(15, " 日期")));
                th.CloseComponent();
            }));
            head.CloseComponent();

            head.OpenComponent<MudTh>(17);
            head.AddComponentParameter(18, "ChildContent", (RenderFragment)(th =>
            {
                th.OpenComponent<MudTableSortLabel<ProductDateSl>>(19);
                // GetValueOrDefault makes a missing quantity sort as 0.
                th.AddComponentParameter(20, "SortBy", new Func<ProductDateSl, object>(x => x.Quantity.GetValueOrDefault()));
                th.AddComponentParameter(21, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(22, " 数量 ")));
                th.CloseComponent();
            }));
            head.CloseComponent();
        };

        // The table invokes this once per item, passing that row's ProductDateSl as context.
        RenderFragment<ProductDateSl> row = context => tr =>
        {
            tr.OpenComponent<MudTd>(24);
            tr.AddComponentParameter(25, "DataLabel", "日期");
            tr.AddComponentParameter(26, "ChildContent", (RenderFragment)(td => td.AddContent(27, context.Date)));
            tr.CloseComponent();

            tr.OpenComponent<MudTd>(29);
            tr.AddComponentParameter(30, "DataLabel", "数量");
            tr.AddComponentParameter(31, "ChildContent", (RenderFragment)(td =>
            {
                td.OpenComponent<MyQuantity>(32);
                // The quantity is passed as is, null included.
                td.AddComponentParameter(33, "num", context.Quantity);
                td.CloseComponent();
            }));
            tr.CloseComponent();
        };

        RenderFragment footer = foot =>
        {
            foot.OpenComponent<MudTh>(35);
            foot.AddComponentParameter(36, "ChildContent", (RenderFragment)(th => th.AddMarkupContent(37, "总计")));
            foot.CloseComponent();

            foot.OpenComponent<MudTh>(39);
            foot.AddComponentParameter(40, "ChildContent", (RenderFragment)(th =>
            {
                th.OpenComponent<MyQuantity>(41);
                // Sums productSls again; a null productSls gives 0 through GetValueOrDefault. The
                // example above totals 7 + 4 = 11.
                th.AddComponentParameter(42, "num", (productSls?.Sum(s => s.Quantity)).GetValueOrDefault());
                th.CloseComponent();
            }));
            foot.CloseComponent();
        };

        // The table is fed productSls directly, with its own search turned off.
        builder.OpenComponent<MyMudTable<ProductDateSl>>(0);
        builder.AddComponentParameter(1, "Items", productSls);
        builder.AddComponentParameter(2, "Loading", loading);
        builder.AddComponentParameter(3, "ShowSearch", false);
        builder.AddComponentParameter(4, "Title", "计件数量");
        builder.AddComponentParameter(5, "ToolBarContent", toolBar);
        builder.AddComponentParameter(9, "HeaderContent", header);
        builder.AddComponentParameter(23, "RowTemplate", row);
        builder.AddComponentParameter(34, "FooterContent", footer);
        builder.CloseComponent();

        builder.OpenComponent<MudDialog>(44);
        builder.AddComponentParameter(45, "Options", new DialogOptions() { FullScreen = true, CloseButton = true, CloseOnEscapeKey = true });
        // Visible and VisibleChanged form a two-way binding, so closing with the close button or
        // the Escape key sets showChart back to false.
        builder.AddComponentParameter(46, "Visible", showChart);
        builder.AddComponentParameter(47, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => showChart = value));
        builder.AddComponentParameter(48, "DialogContent", (RenderFragment)(dialog =>
        {
            // The chart gets the series and labels computed in the last OnParametersSet.
            dialog.OpenComponent<MyChartComponent>(49);
            dialog.AddComponentParameter(50, "Series", Series);
            dialog.AddComponentParameter(51, "labels", XAxisLabels);
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
