/*
 * Entity for an employee with a unique name, a base salary, a required group and a technical flag.
 * GroupName reads the navigation Group, so it is only filled when Group is loaded.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BELVIRIA.Shared.Models.Statics;

namespace BELVIRIA.Shared.Models.DB;

/// <summary>
/// 职工信息表
/// </summary>
[Index(nameof(Name), IsUnique = true)]
public class Staff : MySharedTableColumns
{
    [Display(Name = "编号")]
    public int? StaffID { get; set; }
    /// <summary>
    /// The unique index on Name means two staff members cannot share a name.
    /// </summary>
    [Display(Name = "姓名"), Required(ErrorMessage = MySettings.RequiedString)]
    public string Name { get; set; } = string.Empty;
    [Display(Name = "电话号码")]
    public string Tel { get; set; } = string.Empty;
    [Column(TypeName = "decimal(18,2)"), DataType(DataType.Currency)]
    [DisplayFormat(DataFormatString = "{0:C}", ApplyFormatInEditMode = true)]
    [Display(Name = "底薪")]
    public decimal Salary { get; set; }
    /// <summary>
    /// Range from 1 rejects the default 0, so a group must be set.
    /// </summary>
    [Range(1, int.MaxValue, ErrorMessage = "分组不能为空")]
    [Display(Name = "分组Id")]
    public int GroupId { get; set; }

    /// <summary>
    /// Returns empty instead of throwing when Group is not loaded.
    /// </summary>
    [Display(Name = "分组名称")]
    public string GroupName => Group == null ? string.Empty : Group.Name;
    [Display(Name = "技术人员")]
    public bool IsTechnical { get; set; }

    public virtual Group? Group { get; set; }
}
