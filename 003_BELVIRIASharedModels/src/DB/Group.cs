using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace BELVIRIA.Shared.Models.DB;
/// <summary>
/// Group names must be unique.
/// </summary>
[Index(nameof(Name), IsUnique = true)]
public class Group : MySharedTableColumns
{
	[Required(ErrorMessage = "不能为空。")]
	[Display(Name = "分组名称")]
	public string Name { get; set; } = string.Empty;
	
}
