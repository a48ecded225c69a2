/*
 * Entity for one piece-work record: a staff member's quantity of a product at a moment, with a
 * unit price and a second price for the named master, plus an optional group. ProductName and
 * IsSingle are computed on read from Product and Group, so ProductName is only filled when Product
 * is loaded. The class-level index covers DateTime and StaffName.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BELVIRIA.Shared.Models.Statics;

namespace BELVIRIA.Shared.Models.DB;

/// <summary>
/// 计件数据表
/// </summary>
[Index(nameof(DateTime), nameof(StaffName))]
public class Piece : MySharedTableColumns
{
    [Display(Name = "产品Id")]
    [Required(ErrorMessage = MySettings.RequiedString)]
    public int ProductId { get; set; }

    /// <summary>
    /// NoAction means EF Core does not cascade a product delete to its pieces; the database's
    /// no-action rule decides instead.
    /// </summary>
    [DeleteBehavior(DeleteBehavior.NoAction)]
    public virtual Product? Product { get; set; }

    /// <summary>
    /// Returns empty instead of throwing when Product is null or not loaded.
    /// </summary>
    [Display(Name = "产品名称")]
    public string ProductName { get => Product?.Name??string.Empty; }

    /// <summary>
    /// Nullable so a missing value fails Required instead of silently becoming 0; Range then
    /// rejects 0 and negatives.
    /// </summary>
    [Column(TypeName = "decimal(18,2)"), Display(Name = "数量"), Required(ErrorMessage = MySettings.RequiedString)]
    [Range(0.01, double.MaxValue, ErrorMessage = "数量必须大于0")]
    public decimal? Quantity { get; set; }

    [Column(TypeName = "decimal(18,2)"), DataType(DataType.Currency)]
    [DisplayFormat(DataFormatString = "{0:C}", ApplyFormatInEditMode = true)]
    [Display(Name = "单价")]
    public decimal Price { get; set; }
    [Column(TypeName = "decimal(18,2)"), DataType(DataType.Currency)]
    [DisplayFormat(DataFormatString = "{0:C}", ApplyFormatInEditMode = true)]
    [Display(Name = "师傅单价")]
    public decimal Price2 { get; set; }

    [Display(Name = "编号")]
    public int? StaffID { get; set; }
    /// <summary>
    /// True when Group is empty or equals MySettings.IsSingleString; for example, a Group of "A"
    /// gives false.
    /// </summary>
    [Display(Name = "单算")]
    public bool IsSingle { get => string.IsNullOrEmpty(Group)||Group==MySettings.IsSingleString; }

    [Display(Name = "姓名")]
    [Required(ErrorMessage = "姓名不能为空。")]
    public string StaffName { get; set; } = string.Empty;

    [Display(Name = "师傅姓名")]
    public string StaffName2 { get; set; } = string.Empty;
    [Display(Name = "分组")]
    public string Group { get; set; } = string.Empty;

    public Piece() : base()
    {
        
    }
    /// <summary>
    /// Defaults to local time at construction, so a record never assigned a time keeps its creation
    /// moment.
    /// </summary>
    [Display(Name = "时间")]
    public DateTime? DateTime { get; set; } = System.DateTime.Now;

    
}
