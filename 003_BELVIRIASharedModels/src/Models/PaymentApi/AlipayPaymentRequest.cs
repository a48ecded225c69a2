using System.ComponentModel.DataAnnotations;

namespace BELVIRIA.Shared.Models.Models.PaymentApi;

/// <summary>
/// 支付宝支付请求参数
/// </summary>
public class AlipayPaymentRequest
{
    /// <summary>
    /// 订单号
    /// </summary>
    [Required(ErrorMessage = "订单号不能为空")]
    public required string OrderId { get; set; }
    
    /// <summary>
    /// 支付金额
    /// </summary>
    [Required(ErrorMessage = "支付金额不能为空")]
    [Range(0.01, 100000000.00, ErrorMessage = "支付金额必须大于0且小于1亿")]
    public decimal Amount { get; set; }
    
    /// <summary>
    /// 商品名称
    /// </summary>
    [Required(ErrorMessage = "商品名称不能为空")]
    [StringLength(128, ErrorMessage = "商品名称不能超过128个字符")]
    public required string Subject { get; set; }
    
    /// <summary>
    /// 异步通知地址
    /// </summary>
    public string? NotifyUrl { get; set; }
    
    /// <summary>
    /// 同步返回地址
    /// </summary>
    public string? ReturnUrl { get; set; }

    /// <summary>
    /// 支付方式
    /// </summary>
    [Required(ErrorMessage = "支付方式不能为空")]
    public AlipayType PayType { get; set; }

    /// <summary>
    /// 商品描述（可选）
    /// </summary>
    public string? Body { get; set; }

    /// <summary>
    /// 超时时间（可选，如：5m表示5分钟）
    /// </summary>
    public string? TimeoutExpress { get; set; }
}
