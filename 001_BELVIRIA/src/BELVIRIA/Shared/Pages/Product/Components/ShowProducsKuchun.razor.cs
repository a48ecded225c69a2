/*
 * Renders a product table by filling a MyMudTable with three sortable header cells (name,
 * category, quantity), one row per product and a footer that totals the quantities. The caller
 * passes in the list, the loading flag, the search text that each row highlights, and a flag that
 * hides the category column. That flag is applied in three places: the category header cell, the
 * category row cell and the footer colspan, so the columns stay lined up whichever way it is set.
 * Every builder call carries a fixed literal sequence number, which the renderer uses to match
 * output between renders, so a new call needs its own constant number.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System;
using System.Collections.Generic;
using BELVIRIA.Shared.Base.Shared.MyComponents;
using BELVIRIA.Shared.Models.DB;
using System.Linq;

namespace BELVIRIA.Shared.Pages.Product.Components;

public class ShowProducsKuchun : ComponentBase
{
    [Parameter] public IList<Models.DB.Product> products { get; set; }
    [Parameter] public bool loading { get; set; }
    [Parameter] public string searchString1 { get; set; } = "";
    [Parameter] public bool hiddenCategory { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MyMudTable<Models.DB.Product>>(0);
        builder.AddComponentParameter(1, "Items", products);
        builder.AddComponentParameter(2, "Loading", loading);
        builder.AddComponentParameter(3, "AddUrl", "stock/add");
        builder.AddComponentParameter(4, "HeaderContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MudTh>(5);
            header.AddComponentParameter(6, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudTableSortLabel<Models.DB.Product>>(7);
                // SortBy gives the key the sort label compares rows by; it is boxed to object, so
                // name strings and quantity numbers each compare by their own type.
                cell.AddComponentParameter(8, "SortBy", new Func<Models.DB.Product, object>(x => x.Name));
                cell.AddComponentParameter(9, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(10, " 名称 ")));
                cell.CloseComponent();
            }));
            header.CloseComponent();

            header.OpenComponent<MudTh>(11);
            // When hiddenCategory is true the header cell gets the hidden attribute; when false
            // the attribute is left out and the column shows.
            header.AddComponentParameter(12, "hidden", hiddenCategory);
            header.AddComponentParameter(13, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudTableSortLabel<Models.DB.Product>>(14);
                // A product with no category sorts under an empty string, so those rows group
                // together at one end instead of failing on a null key.
                cell.AddComponentParameter(15, "SortBy", new Func<Models.DB.Product, object>(x => x.Category?.FullName ?? string.Empty));
                cell.AddComponentParameter(16, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(17, " 分类 ")));
                cell.CloseComponent();
            }));
            header.CloseComponent();

            header.OpenComponent<MudTh>(18);
            header.AddComponentParameter(19, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudTableSortLabel<Models.DB.Product>>(20);
                cell.AddComponentParameter(21, "SortBy", new Func<Models.DB.Product, object>(x => x.Quantity));
                cell.AddComponentParameter(22, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(23, " 数量 ")));
                cell.CloseComponent();
            }));
            header.CloseComponent();
        }));
        // The table calls this template once per item, and context is that row's product.
        builder.AddComponentParameter(24, "RowTemplate", (RenderFragment<Models.DB.Product>)(context => row =>
        {
            row.OpenComponent<MudTd>(25);
            row.AddComponentParameter(26, "DataLabel", "名称");
            row.AddComponentParameter(27, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MyProduct>(28);
                cell.AddComponentParameter(29, "HighliterString", searchString1);
                cell.AddComponentParameter(30, "Product", context);
                // Each name links to that product's inventory page, e.g. Id 7 gives
                // "inventory/list/7".
                cell.AddComponentParameter(31, "Href", $"inventory/list/{context.Id}");
                cell.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<MudTd>(32);
            // Uses the same flag as the category header cell so the row cells stay under the right
            // headers.
            row.AddComponentParameter(33, "hidden", hiddenCategory);
            row.AddComponentParameter(34, "DataLabel", "分类");
            row.AddComponentParameter(35, "HideSmall", true);
            // A product without a category renders an empty cell.
            row.AddComponentParameter(36, "ChildContent", (RenderFragment)(cell => cell.AddContent(37, context.Category?.FullName)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(38);
            row.AddComponentParameter(39, "DataLabel", "数量");
            row.AddComponentParameter(40, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MyQuantity>(41);
                cell.AddComponentParameter(42, "num", context.Quantity);
                cell.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.AddComponentParameter(43, "FooterContent", (RenderFragment)(footer =>
        {
            footer.OpenComponent<MudTh>(44);
            // The label cell spans the name column plus the category column when that column is
            // shown, so the total sits under quantity: hidden gives "1", visible gives "2".
            footer.AddComponentParameter(45, "colspan", hiddenCategory ? "1" : "2");
            footer.AddComponentParameter(46, "ChildContent", (RenderFragment)(cell => cell.AddMarkupContent(47, "总计")));
            footer.CloseComponent();

            footer.OpenComponent<MudTh>(48);
            footer.AddComponentParameter(49, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MyQuantity>(50);
                // The total covers every item in products, not only the rows left after filtering;
                // a null list gives no total, as the table itself accepts it.
                cell.AddComponentParameter(51, "num", products?.Sum(s => s.Quantity));
                cell.CloseComponent();
            }));
            footer.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
