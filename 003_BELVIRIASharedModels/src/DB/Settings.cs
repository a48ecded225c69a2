/*
 * Stores the overtime settings. IsOverTime decides from the time of day alone whether a moment is
 * overtime. OverTimePrice then raises a unit price by the chosen plan, and returns the price
 * unchanged outside overtime.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BELVIRIA.Shared.Models.DB;

/// <summary>
/// 系统设置表
/// </summary>
public class Settings: MySharedTableColumns
{
    
    /// <summary>
    /// 是否开始加班功能
    /// </summary>
    public bool IsUseOverTime { get; set; }
    /// <summary>
    /// 平时时间截至
    /// </summary>
    public TimeOnly OverTimeStart { get; set; }
    /// <summary>
    /// 加班计划：add 单价增加固定金额||percent 单价按比例增加
    /// </summary>
    public OverTimePlanOptions Overtimeplan { get; set; }
    /// <summary>
    /// Only two decimals are stored, so a percent rate such as 0.125 cannot be kept exactly.
    /// </summary>
    [Column(TypeName ="decimal(18,2)"),DataType(DataType.Currency)]
    [DisplayFormat(DataFormatString = "{0:C}", ApplyFormatInEditMode = true)]
    public decimal OverTimePlanNum { get; set; }
    public bool IsOverTime(DateTime dt)
    {
        // The date is ignored and the bound is inclusive: with OverTimeStart 18:00, 18:00 is
        // overtime and 17:59 is not. The result is always false while the feature is off.
        return IsUseOverTime && TimeOnly.FromDateTime(dt) >= OverTimeStart;
    }
    [DataType(DataType.Currency)]
    public decimal OverTimePrice(decimal price, DateTime dt)
    {
        if (IsOverTime(dt))
        {
            switch (Overtimeplan)
            {
                case OverTimePlanOptions.add:
                    // For example, price 10 with OverTimePlanNum 2 gives 12.
                    return price + OverTimePlanNum;
                case OverTimePlanOptions.percent:
                    // OverTimePlanNum acts as a fraction: price 10 with 0.2 gives 12.
                    return price + price * OverTimePlanNum;
                // A value outside both plans leaves the price unchanged.
                default:
                    break;
            }

        }
        return price;
    }
    
    /// <summary>
    /// 是否是师傅(绑定好师傅单价)
    /// </summary>
    public bool IsShifu { get; set; }

    public Settings() : base()
    {

    }
    public enum OverTimePlanOptions
    {
        add, percent
    }
}
