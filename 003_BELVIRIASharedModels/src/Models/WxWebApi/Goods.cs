/*
 * Entity for a sellable item with a price and one required category.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BELVIRIA.Shared.Models.DB;

namespace BELVIRIA.Shared.Models.Models.WxWebApi;
public class Goods : MySharedTableColumns
{
	public required string Name { get; set; }// 商品名称
	public string? Url { get; set; }
	public string? Description { get; set; }
	public string? ImageUrl { get; set; }
	[Column(TypeName = "decimal(18,2)")] // 指定 decimal 类型的精度和小数位数
	[DataType(DataType.Currency)]
	public decimal Price { get; set; } // 商品价格

    public int CategoryId { get; set; }
    /// <summary>
    /// The null! initializer only satisfies the compiler. The property stays null until EF Core
    /// loads it or it is assigned, while CategoryId holds the link.
    /// </summary>
    public virtual Category Category { get; set; } = null!;

}
