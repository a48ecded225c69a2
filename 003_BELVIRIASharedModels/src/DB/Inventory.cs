/*
 * Entity for one stocktake with its counted lines.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace BELVIRIA.Shared.Models.DB;

public class Inventory : MySharedTableColumns
{
	public bool Inventoried { get; set; } = false;//盘点标识
	public string? Remark { get; set; }

	/// <summary>
	/// Sums each line's PAL. It is null when InventoryProducts is null and zero when the list is
	/// empty.
	/// </summary>
	[Column(TypeName = "decimal(18,2)")]
	public decimal? TotalPAL => InventoryProducts?.Sum(s => s.PAL);

	public virtual IList<InventoryProduct>? InventoryProducts { get; set; }

}
