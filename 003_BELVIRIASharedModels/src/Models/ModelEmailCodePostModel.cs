/*
 * Posted email verification code for a product.
 */
using System.ComponentModel.DataAnnotations;

namespace BELVIRIA.Shared.Models.Models;

public class ModelEmailCodePostModel
{
    [EmailAddress(ErrorMessage = "不是有效的邮箱地址。")]
    public string Email { get; set; } = "";

    /// <summary>
    /// The range check converts the string to a number, so "012345" becomes 12345 and fails, while
    /// an empty string passes.
    /// </summary>
    [Range(100000, 999999, ErrorMessage = "请输入6位数字验证码。")]
    public string Code { get; set; } = "";

    public DateTime DateTime { get; set; } = DateTime.Now;
    public required int ProductId { get; set; }
}
