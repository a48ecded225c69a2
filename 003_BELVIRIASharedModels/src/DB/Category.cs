/*
 * Entity for a category that can nest under one parent and carries two default prices. The
 * class-level index keeps category names unique. FullName adds only one parent level, so parent
 * "A" with child "B" gives "A-B", and a grandchild still shows just its parent and itself.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BELVIRIA.Shared.Models.Attributes;
using BELVIRIA.Shared.Models.Statics;


namespace BELVIRIA.Shared.Models.DB;
[Index(nameof(CategoryName), IsUnique = true)]
public class Category : MySharedTableColumns
{
	[Required(ErrorMessage = MySettings.RequiedString)]
	[Display(Name = "分类名称")]
	public string CategoryName { get; set; } = string.Empty;

	/// <summary>
	/// Stored with two decimal places and shown as currency, in edit mode too.
	/// </summary>
	[Column(TypeName = "decimal(18,2)")]
	[DataType(DataType.Currency)]
	[DisplayFormat(DataFormatString = "{0:C}", ApplyFormatInEditMode = true)]
	[Display(Name = "默认单价")]
	public decimal CategoryPrice { get; set; }

	[Column(TypeName = "decimal(18,2)")]
	[DataType(DataType.Currency)]
	[DisplayFormat(DataFormatString = "{0:C}", ApplyFormatInEditMode = true)]
	[Display(Name = "默认师傅单价")]
	public decimal CategoryPrice2 { get; set; }

	/// <summary>
	/// Null marks a top-level category. Parent and Children are the two ends of this same
	/// self-reference.
	/// </summary>
	[Display(Name = "上级分类Id")]
	public int? ParentId { get; set; }
	public virtual Category? Parent { get; set; }
	public virtual IList<Category> Children { get; set; } = [];
	/// <summary>
    /// 备用字段
	/// </summary>
	[ExportIgnore]
	public string? FullName => this.Parent == null ? this.CategoryName : this.Parent.CategoryName +"-"+this.CategoryName;
	/// <summary>
	/// Not mapped to a column, so it is false on every loaded category until set.
	/// </summary>
	[ExportIgnore]//筛选分类时使用
    [NotMapped]
    public bool Show { get; set; }
}
