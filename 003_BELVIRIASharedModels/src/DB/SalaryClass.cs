using System.ComponentModel.DataAnnotations;
using BELVIRIA.Shared.Models.Attributes;

namespace BELVIRIA.Shared.Models.DB;

/// <summary>
/// 月工资结算类
/// </summary>
public class SalaryClass
{
    [Display(Name = "编号")]
    public int? StaffID { get; set; }
    [Display(Name = "姓名")]
    public string StaffName { get; set; } = string.Empty;
    [ExportIgnore]
    public string Group { get; set; } = string.Empty;
    /// <summary>
    /// 分组合计（小时制_正常）
    /// </summary>
    [ExportIgnore]
    public decimal? GroupAvage { get; set; }
    /// <summary>
    /// 分组加班合计（小时制_加班）
    /// </summary>
    [ExportIgnore]
    public decimal? GroupAvageOvertime { get; set; }
    /// <summary>
    /// 单算小计
    /// </summary>
    [ExportIgnore]
    public decimal? SingleSalary { get; set; }
    /// <summary>
    /// 计件合计
    /// </summary>
    [Display(Name = "计件")]
    public decimal? Subtotal => GroupAvage + GroupAvageOvertime + SingleSalary;
   
}



/// <summary>
/// 月工资结算类
/// </summary>
public class SalaryClassMonth : SalaryClass
{
    /// <summary>
    /// 底薪
    /// </summary>
    [Display(Name = "底薪")]
    public decimal Salary { get; set; }
    /// <summary>
    /// 合计
    /// </summary>
    [Display(Name = "合计")]
    public decimal? Total => Subtotal + Salary;
}
