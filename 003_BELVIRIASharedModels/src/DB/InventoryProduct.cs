/*
 * Entity for one counted product line in a stocktake.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace BELVIRIA.Shared.Models.DB;

public class InventoryProduct : MySharedTableColumns
{
	public int InventoryId { get; set; }
	public int ProductId { get; set; }
	public virtual Product? Product { get; set; }

	[Column(TypeName = "decimal(18,2)")]
	public decimal Quantity { get; set; } = decimal.Zero;//物料盘点 数量

	/// <summary>
	/// Counted quantity minus the product's Quantity, so 8 counted against 10 gives -2. A count of
	/// zero or an unloaded Product gives 0.
	/// </summary>
	[Column(TypeName = "decimal(18,2)")]
	public decimal PAL => Quantity == decimal.Zero || this.Product == null ? 0 : Quantity - this.Product.Quantity;//物料盘点 差异
}
