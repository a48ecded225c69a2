/*
 * Entity for a group with a required name, which the unique index keeps from being shared by two
 * groups.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BELVIRIA.Shared.Models.Statics;

namespace BELVIRIA.Shared.Models.DB;
[Index(nameof(Name), IsUnique = true)]
public class Group : MySharedTableColumns
{
	[Required(ErrorMessage = MySettings.RequiedString)]
	[Display(Name = "分组名称")]
	public string Name { get; set; } = string.Empty;
	
}
