/*
 * Summarises the pieces given by the parent: on each parameter set it groups them by category full
 * name and by product ID, summing quantities, and builds matching chart labels and values from the
 * category totals. When pieces is null only the category list is cleared.
 */
using Microsoft.AspNetCore.Components;
using BELVIRIA.Shared.Models.Models;

namespace BELVIRIA.Shared.Pages.Piece.Components;

public partial class ShowPieceSums
{
    [Parameter] public IEnumerable<Models.DB.Piece>? pieces { get; set; }
    [Parameter] public bool loading { get; set; }
    [Parameter] public string? searchString1 { get; set; }

    IList<ProductSl>? products;

    Base.Shared.MyComponents.MyMudTable<ProductCategorySl> table;

    IList<ProductCategorySl>? productCategorySl;
    double[] data = new double[] { };
    string[]? labels;
    bool showAll = false;
    bool showChart = false;

    private void checkSelected(bool e)
    {
        // Applies one detail flag to every category row, skipping when the list is null, and keeps
        // it in showAll.
        productCategorySl?.ToList().ForEach(f => f.ShowDetail = e);
        showAll = e;
    }

    protected override void OnParametersSet()
    {
        if (pieces != null)
        {
            productCategorySl = pieces.GroupBy(g => g.Product?.Category?.FullName)
                        .Select(s => new ProductCategorySl
                        {
                            Category = s.Key,
                            Quantity = s.Sum(c => c.Quantity)
                        })
                        .ToList();
            //产品
            products = pieces.GroupBy(g => new { g.ProductId })
                .Select(s => new ProductSl
                {
                    ProductID = s.Key.ProductId,
                    Product = pieces.First(f => f.ProductId == s.Key.ProductId).Product,
                    Quantity = s.Sum(c => c.Quantity)
                }).ToList();
            // Labels and data come from the same list in the same order, so index i of each
            // describes one category, e.g. labels[0] with data[0].
            labels = productCategorySl
                .Select(s => s.Category!).ToArray();
           data = productCategorySl
                .Select(s => (double)s.Quantity!.Value).ToArray();
        }
        else
        {
            productCategorySl = null;
        }
    }
}
