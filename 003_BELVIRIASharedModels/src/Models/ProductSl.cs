/*
 * Quantity per product id, optionally carrying the product itself.
 */
using System.ComponentModel.DataAnnotations;
using BELVIRIA.Shared.Models.DB;

namespace BELVIRIA.Shared.Models.Models;

public class ProductSl
{
	[Display(Name = "产品ID")]
	public int ProductID { get; set; }
	/// <summary>
	/// Name reads through this property, so Name stays null until Product is set, even when
	/// ProductID has a value.
	/// </summary>
	public Product? Product { get; set; }

    [Display(Name = "数量")]
    public decimal?  Quantity { get; set; }

    //扩展
    [Display(Name = "产品名称")]
	public string? Name => Product?.Name;
}
