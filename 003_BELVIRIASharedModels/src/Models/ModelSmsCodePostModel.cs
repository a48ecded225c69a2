/*
 * Posted SMS verification code for a product.
 */
using System.ComponentModel.DataAnnotations;

namespace BELVIRIA.Shared.Models.Models;

public class ModelSmsCodePostModel
{
    /// <summary>
    /// Eleven digits: a 1, then 3–9, then nine more. A second digit of 2 fails, and an empty string
    /// passes.
    /// </summary>
    [RegularExpression(@"^1[3-9]\d{9}$", ErrorMessage = "不是有效的手机号码。")]
    public string Phone { get; set; } = "";

    [Range(100000, 999999, ErrorMessage = "请输入6位数字验证码。")]
    public string Code { get; set; } = "";
    public DateTime DateTime { get; set; } = DateTime.Now;
    public required int ProductId { get; set; }
}
