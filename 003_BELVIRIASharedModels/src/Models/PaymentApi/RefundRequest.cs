using System.ComponentModel.DataAnnotations;

namespace BELVIRIA.Shared.Models.Models.PaymentApi;

/// <summary>
/// 退款请求参数
/// </summary>
public class RefundRequest
{
    /// <summary>
    /// 原订单号
    /// </summary>
    [Required(ErrorMessage = "订单号不能为空")]
    public required string OrderId { get; set; }

    /// <summary>
    /// 退款金额
    /// </summary>
    [Required(ErrorMessage = "退款金额不能为空")]
    [Range(0.01, 100000000.00, ErrorMessage = "退款金额必须大于0且小于1亿")]
    public decimal RefundAmount { get; set; }

    /// <summary>
    /// 退款原因
    /// </summary>
    [Required(ErrorMessage = "退款原因不能为空")]
    [StringLength(80, ErrorMessage = "退款原因不能超过80个字符")]
    public required string RefundReason { get; set; }

    /// <summary>
    /// 退款单号（支付宝需要）
    /// </summary>
    [Required(ErrorMessage = "退款单号不能为空")]
    public required string RefundNo { get; set; }
}
