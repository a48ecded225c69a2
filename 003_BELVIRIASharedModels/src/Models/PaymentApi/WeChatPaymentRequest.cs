using System.ComponentModel.DataAnnotations;

namespace BELVIRIA.Shared.Models.Models.PaymentApi;

/// <summary>
/// 微信支付请求参数
/// </summary>
public class WeChatPaymentRequest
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
    /// 商品描述
    /// </summary>
    [Required(ErrorMessage = "商品描述不能为空")]
    [StringLength(128, ErrorMessage = "商品描述不能超过128个字符")]
    public required string Description { get; set; }

    /// <summary>
    /// 通知地址
    /// </summary>
    public string? NotifyUrl { get; set; }

    /// <summary>
    /// 支付方式
    /// </summary>
    [Required(ErrorMessage = "支付方式不能为空")]
    public WeChatPayType PayType { get; set; }

    /// <summary>
    /// 用户OpenID（公众号/小程序支付必填）
    /// </summary>
    public string? OpenId { get; set; }

    /// <summary>
    /// 客户端IP
    /// </summary>
    public string? ClientIp { get; set; }

    /// <summary>
    /// 附加数据
    /// </summary>
    public string? Attach { get; set; }
}
