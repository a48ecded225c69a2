/*
 * Groups the pieces parameter into one total per product and shows those totals in a sortable
 * table with a grand-total footer, plus a full-screen dialog that charts the same totals.
 * OnParametersSet rebuilds products, labels and data from pieces, and BuildRenderTree only reads
 * those fields, so the table and chart show whatever the last non-null pieces produced. The
 * toolbar button sets showChart and the dialog's VisibleChanged callback writes it back; that flag
 * is the only state the two parts share.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using MudBlazor;
using BELVIRIA.Shared.Base.Shared.MyComponents;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Models;

namespace BELVIRIA.Shared.Pages.Piece.Components
{
    public class ShowPieceSumsTolist : ComponentBase
    {
        [Parameter]
        public IEnumerable<BELVIRIA.Shared.Models.DB.Piece>? pieces { get; set; }
        [Parameter]

        public bool loading { get; set; }
        [Parameter]

        public string? searchString1 { get; set; }
        [Parameter]

        public string? name { get; set; }
        [Parameter]
        public DateTime? dateTime { get; set; }

        /// <summary>
        /// Stays null until pieces first arrives non-null, so the table receives null Items and the
        /// footer total is null until then.
        /// </summary>
        private IList<ProductSl>? products;

        private const string ChartIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M11 2v20c-5.07-.5-9-4.79-9-10s3.93-9.5 9-10zm2.03 0v8.99H22c-.47-4.74-4.24-8.52-8.97-8.99zm0 11.01V22c4.74-.47 8.5-4.25 8.97-8.99h-8.97z\"/>";

        /// <summary>
        /// Each sequence number is a fixed literal tied to one call site so the renderer can match
        /// frames across renders; new calls need numbers not yet used in the same builder.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MyMudTable<ProductSl>>(0);
            builder.AddComponentParameter(1, "Items", products);
            builder.AddComponentParameter(2, "Loading", loading);
            builder.AddComponentParameter(3, "Title", "名称汇总");
            // If name is null the interpolation yields just "piece/add/".
            builder.AddComponentParameter(4, "AddUrl", "piece/add/" + name);
            builder.AddComponentParameter(5, "ToolBarContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<MudIconButton>(6);
                toolbar.AddComponentParameter(7, "Icon", ChartIcon);
                // The callback is bound to this component, so the click re-renders it and the
                // dialog below picks up the new flag.
                toolbar.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showChart = true));
                toolbar.CloseComponent();
            }));
            builder.AddComponentParameter(9, "HeaderContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudTh>(10);
                header.AddAttribute(11, "ChildContent", (RenderFragment)(th =>
                {
                    th.OpenComponent<MudTableSortLabel<ProductSl>>(12);
                    // Rows with a null Product sort by a null name, as their links and labels
                    // allow for.
                    th.AddComponentParameter(13, "SortBy", new Func<ProductSl, object>(x => x.Product?.Name));
                    th.AddComponentParameter(14, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(15, " 产品")));
                    th.CloseComponent();
                }));
                header.CloseComponent();
                header.OpenComponent<MudTh>(17);
                header.AddAttribute(18, "ChildContent", (RenderFragment)(th =>
                {
                    th.OpenComponent<MudTableSortLabel<ProductSl>>(19);
                    // A null Quantity sorts as zero rather than as null.
                    th.AddComponentParameter(20, "SortBy", new Func<ProductSl, object>(x => x.Quantity.GetValueOrDefault()));
                    th.AddComponentParameter(21, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(22, " 数量 ")));
                    th.CloseComponent();
                }));
                header.CloseComponent();
            }));
            builder.AddComponentParameter(23, "RowTemplate", (RenderFragment<ProductSl>)(context => row =>
            {
                row.OpenComponent<MudTd>(24);
                row.AddComponentParameter(25, "DataLabel", "产品");
                row.AddAttribute(26, "ChildContent", (RenderFragment)(td =>
                {
                    td.OpenComponent<MyProduct>(27);
                    td.AddComponentParameter(28, "Product", context.Product);
                    td.AddComponentParameter(29, "HighliterString", searchString1);
                    // With no dateTime the link is an empty string; otherwise it has the form
                    // piece/{product name}/{yyyy-MM-dd}/{name}, and a null Product leaves the name
                    // segment empty.
                    td.AddComponentParameter(30, "Href", dateTime.HasValue ? $"piece/{context.Product?.Name}/{dateTime:yyyy-MM-dd}/{name}" : "");
                    td.CloseComponent();
                }));
                row.CloseComponent();
                row.OpenComponent<MudTd>(32);
                row.AddComponentParameter(33, "DataLabel", "数量");
                row.AddAttribute(34, "ChildContent", (RenderFragment)(td =>
                {
                    td.OpenComponent<MyQuantity>(35);
                    td.AddComponentParameter(36, "num", context.Quantity);
                    td.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.AddComponentParameter(37, "FooterContent", (RenderFragment)(footer =>
            {
                footer.OpenComponent<MudTh>(38);
                footer.AddAttribute(39, "ChildContent", (RenderFragment)(th => th.AddMarkupContent(40, "总计")));
                footer.CloseComponent();
                footer.OpenComponent<MudTh>(42);
                footer.AddAttribute(43, "ChildContent", (RenderFragment)(th =>
                {
                    th.OpenComponent<MyQuantity>(44);
                    // Sums the already-grouped totals, so it equals the sum of all piece
                    // quantities; it is null while products is null.
                    th.AddComponentParameter(45, "num", products?.Sum(s => s.Quantity));
                    th.CloseComponent();
                }));
                footer.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudDialog>(47);
            builder.AddComponentParameter(48, "Options", new DialogOptions { FullScreen = true, CloseButton = true, CloseOnEscapeKey = true });
            builder.AddComponentParameter(49, "Visible", showChart);
            // Writing the closed state back matters because the dialog can close itself via its
            // close button or Escape, and a stale true would reopen it on the next render.
            builder.AddComponentParameter(50, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => showChart = value));
            builder.AddAttribute(51, "DialogContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<MyChartComponent>(52);
                // labels and data are parallel arrays built from the same products list, so index
                // i in both refers to the same product.
                dialog.AddComponentParameter(53, "labels", labels);
                dialog.AddComponentParameter(54, "data", data);
                dialog.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnParametersSet()
        {
            // A null pieces leaves the previous products, labels and data untouched rather than
            // clearing them.
            if (pieces == null)
            {
                return;
            }
            // Every piece in a group shares the key's ProductId, so FirstOrDefault always returns
            // the group's first piece and its Product is used for the row; for example, three
            // pieces of product 5 with quantities 2, 3 and 4 become one row with Quantity 9.
            products = pieces.GroupBy(g => new { g.ProductId }).Select(s => new ProductSl
            {
                ProductID = s.Key.ProductId,
                Product = s.FirstOrDefault(w => w.ProductId == s.Key.ProductId)?.Product,
                Quantity = s.Sum(c => c.Quantity)

            }).ToList();
            // A row whose Product is null contributes a null label.
            labels = products.Select(s => s.Product?.Name).ToArray();
            data = products.Select(s => (double)s.Quantity).ToArray();
        }

        private string[]? labels = [];

        private double[] data = [];

        private bool showChart;
    }
}
