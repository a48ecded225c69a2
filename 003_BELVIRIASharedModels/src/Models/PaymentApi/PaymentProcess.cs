namespace BELVIRIA.Shared.Models.Models.PaymentApi;

/// <summary>
/// 支付宝回调通知参数
/// </summary>
public class PaymentProcess
{
    /// <summary>
    /// 订单号
    /// </summary>
    public required string outTradeNo { get; set; }

    /// <summary>
    /// 支付宝交易号
    /// </summary>
    public required string tradeNo { get; set; }

    /// <summary>
    /// 支付金额
    /// </summary>
    public decimal totalAmount { get; set; }

    /// <summary>
    /// 支付时间
    /// </summary>
    public DateTime paymentTime { get; set; }
}
