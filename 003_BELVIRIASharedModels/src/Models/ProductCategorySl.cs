/*
 * Quantity per category row, with a ShowDetail flag that defaults to false and is marked
 * ExportIgnore.
 */
using System.ComponentModel.DataAnnotations;
using BELVIRIA.Shared.Models.Attributes;

namespace BELVIRIA.Shared.Models.Models;

public class ProductCategorySl
{
	[Display(Name = "分类")]
	public string? Category { get; set; }

    [Display(Name = "数量")]
    public decimal? Quantity { get; set; }

	[ExportIgnore]
	public bool ShowDetail { get; set; } = false;
}
