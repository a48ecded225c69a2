/*
 * Entity for a stock entry of one product with a quantity and remarks. The class-level index is on
 * Remarks, and ProductName depends on Product being loaded.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BELVIRIA.Shared.Models.Statics;

namespace BELVIRIA.Shared.Models.DB;


/// <summary>
/// 库存表
/// </summary>
[Index(nameof(Remarks))]
public class Stock : MySharedTableColumns
{
    [Display(Name = "产品Id"), Required(ErrorMessage = "产品Id是必填项")]
    public int ProductId { get; set; }
    
    public virtual Product? Product { get; set; }
    /// <summary>
    /// Empty when Product is not loaded.
    /// </summary>
    [Display(Name = "产品名称")]
    public string ProductName => Product == null ? string.Empty : Product.Name;
    /// <summary>
    /// Nullable so a missing quantity fails Required instead of defaulting to 0.
    /// </summary>
    [Required(ErrorMessage = MySettings.RequiedString), NotZero]
    [Column(TypeName = "decimal(18,2)"), Display(Name = "数量")]
    public decimal? Quantity { get; set; }
    [Display(Name = "备注")]
    public string Remarks { get; set; } =  string.Empty;
}
