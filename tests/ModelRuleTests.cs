using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Models.WxWebApi;

namespace BELVIRIA.Tests;

/// <summary>
/// Rules of the models that the piece-work, wage and permission jobs rest on.
/// </summary>
public class ModelRuleTests
{
    /// <summary>
    /// Overtime switched on from 18:00, with the given plan and amount.
    /// </summary>
    static Settings Overtime(Settings.OverTimePlanOptions plan, decimal num) => new()
    {
        IsUseOverTime = true,
        OverTimeStart = new TimeOnly(18, 0),
        Overtimeplan = plan,
        OverTimePlanNum = num,
    };

    [Fact]
    public void OvertimeStartsAtTheCutoffAndRaisesThePriceByThePlan()
    {
        var add = Overtime(Settings.OverTimePlanOptions.add, 0.30m);
        var day = new DateTime(2026, 12, 14);
        // 17:59 is before the cutoff; 18:00 itself already counts.
        Assert.False(add.IsOverTime(day.AddHours(17).AddMinutes(59)));
        Assert.True(add.IsOverTime(day.AddHours(18)));
        Assert.Equal(2.00m, add.OverTimePrice(2.00m, day.AddHours(17)));
        // With the add plan, 2.00 + 0.30 = 2.30.
        Assert.Equal(2.30m, add.OverTimePrice(2.00m, day.AddHours(19)));
        // With the percent plan, 2.00 × (1 + 0.5) = 3.00.
        Assert.Equal(3.00m, Overtime(Settings.OverTimePlanOptions.percent, 0.5m).OverTimePrice(2.00m, day.AddHours(19)));
    }

    [Fact]
    public void OvertimeSwitchedOffNeverRaisesThePrice()
    {
        var off = Overtime(Settings.OverTimePlanOptions.add, 0.30m);
        off.IsUseOverTime = false;
        Assert.Equal(2.00m, off.OverTimePrice(2.00m, new DateTime(2026, 12, 14, 23, 0, 0)));
    }

    [Fact]
    public void ProductFallsBackToItsCategoryPricesOnlyWhenItsOwnAreZero()
    {
        var category = new Category { CategoryName = "裤子", CategoryPrice = 1.5m, CategoryPrice2 = 0.5m };
        // With no price of its own (0), the product takes the category's: 1.5 and 0.5.
        Assert.Equal(1.5m, new Product { Name = "A", Category = category }.DefaultPrice);
        Assert.Equal(0.5m, new Product { Name = "A", Category = category }.DefaultPrice2);
        Assert.Equal(2m, new Product { Name = "B", Price = 2m, Category = category }.DefaultPrice);
        // No category and no price gives 0.
        Assert.Equal(0m, new Product { Name = "C" }.DefaultPrice);
    }

    [Fact]
    public void RoleNeedsEveryAskedPermission()
    {
        var viewer = new Role { RoleName = "只能看", Permissions = Permissions.View | Permissions.Insert };
        Assert.True(viewer.HasPermission(Permissions.Insert));
        Assert.False(viewer.HasPermission(Permissions.Delete));
        // Every asked flag is needed: Update is missing, so View | Update fails.
        Assert.False(viewer.HasPermission(Permissions.View | Permissions.Update));
    }

    [Fact]
    public void NotZeroRefusesZeroNullAndOtherTypes()
    {
        var rule = new NotZeroAttribute();
        Assert.True(rule.IsValid(-3m));
        Assert.True(rule.IsValid(1));
        Assert.False(rule.IsValid(0m));
        Assert.False(rule.IsValid(null));
        // Only decimal and int pass. A double 1.0 is refused even though it is not zero.
        Assert.False(rule.IsValid(1.0));
        // The message always names 数量, whatever name is passed.
        Assert.Equal("数量 不能为0。", rule.FormatErrorMessage(""));
    }
}
