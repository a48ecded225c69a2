/*
 * Entity for a product with its own two prices, a quantity, image fields and a required category,
 * with Name kept unique by an index. DefaultPrice and DefaultPrice2 use the product's own price
 * when it is non-zero and otherwise fall back to the category's price. For example, Price 0 with a
 * category price of 5 gives 5, while Price 3 gives 3. If Category is not loaded, the fallback
 * yields the product's 0, so callers must include Category to get category prices.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BELVIRIA.Shared.Models.Statics;

namespace BELVIRIA.Shared.Models.DB;

/// <summary>
/// 产品
/// </summary>
[Index(nameof(Name), IsUnique = true)]
public class Product : MySharedTableColumns
{
    /// <summary>
    /// Because of the unique index on Name, the database rejects a second product with the same
    /// name.
    /// </summary>
    [Display(Name = "产品名称"), Required(ErrorMessage = MySettings.RequiedString)]
    public string Name { get; set; } = string.Empty;

    [Column(TypeName = "decimal(18,2)"), DataType(DataType.Currency)]
    [DisplayFormat(DataFormatString = "{0:C}", ApplyFormatInEditMode = true)]
    [Display(Name = "产品单价")]
    public decimal Price { get; set; }

    [Column(TypeName = "decimal(18,2)"), DataType(DataType.Currency)]
    [DisplayFormat(DataFormatString = "{0:C}", ApplyFormatInEditMode = true)]
    [Display(Name = "师傅单价")]
    public decimal Price2 { get; set; }

    [Column(TypeName = "decimal(18,2)"), Display(Name = "数量")]
    public decimal Quantity { get; set; }

    public string? ImageUrl { get; set; }

    public string? Thumbnail { get; set; }

    public string? ImageName { get; set; }

    [Display(Name = "关注")]
    public bool IsMarked { get; set; }

    /// <summary>
    /// Range starting at 1 makes the int default 0 fail validation, so a category must be chosen.
    /// </summary>
    [Range(1, int.MaxValue, ErrorMessage = "分类不能为空")]
    [Display(Name = "分类Id")]
    public int CategoryId { get; set; }

    /// <summary>
    /// NoAction stops EF Core from cascading a category delete to its products.
    /// </summary>
    [DeleteBehavior(DeleteBehavior.NoAction)]
    public virtual Category? Category { get; set; }

    /// <summary>
    /// Empty when Category is not loaded, which also affects the DefaultPrice fallbacks below.
    /// </summary>
    [Display(Name = "分类名称")]
    public string CategoryName => Category == null ? string.Empty : Category.CategoryName;

    /// <summary>
    /// 产品的默认单价，
    /// 如果产品没有指定单价（为0），且产品关联的分类不为null且分类的单价不为 0，则使用分类的单价进行返回，
    /// 否则返回产品的单价。
    /// </summary>
    [Display(Name = "默认单价")]
    public decimal DefaultPrice => (Price != decimal.Zero)
        ? Price
        : (Category != null && Category.CategoryPrice != decimal.Zero)
            ? Category.CategoryPrice
            : Price;

    /// <summary>
    /// 产品的默认师傅单价，
    /// 如果产品没有指定师傅单价（为0），且产品关联的分类不为null且分类的师傅单价不为 0，则使用分类的师傅单价进行返回，
    /// 否则返回产品的师傅单价。
    /// </summary>
    [Display(Name = "默认师傅单价")]
    public decimal DefaultPrice2 => (Price2 != decimal.Zero)
        ? Price2
        : (Category != null && Category.CategoryPrice2 != decimal.Zero)
            ? Category.CategoryPrice2
            : Price2;

    public Product() { }
}
