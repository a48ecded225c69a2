using System;
using System.Collections.Generic;

namespace BELVIRIA.Shared.Models.Models.PaymentApi;

/// <summary>
/// 统一支付响应结果
/// </summary>
/// <typeparam name="T">响应数据类型</typeparam>
public class PaymentResponse<T>
{
    /// <summary>
    /// 是否成功
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// 响应数据
    /// </summary>
    public T? Data { get; set; }

    /// <summary>
    /// 错误消息
    /// </summary>
    public string? Message { get; set; } = string.Empty;

    /// <summary>
    /// 错误代码
    /// </summary>
    public string? ErrorCode { get; set; } = string.Empty;
}

/// <summary>
/// 微信支付结果
/// </summary>
public class WeChatPaymentResult
{
    /// <summary>
    /// 支付URL（H5支付、公众号支付等）
    /// </summary>
    public string? PaymentUrl { get; set; }

    /// <summary>
    /// 是否已经支付完成
    /// </summary>
    public bool AlreadyPaid { get; set; }

    /// <summary>
    /// 预支付交易会话标识
    /// </summary>
    public string? PrepayId { get; set; }

    /// <summary>
    /// JSAPI支付参数（公众号支付）
    /// </summary>
    public Dictionary<string, string>? JsapiParams { get; set; }
}

/// <summary>
/// 订单查询结果
/// </summary>
public class OrderQueryResult
{
    /// <summary>
    /// 订单号
    /// </summary>
    public required string OrderId { get; set; }

    /// <summary>
    /// 交易号
    /// </summary>
    public required string TransactionId { get; set; }

    /// <summary>
    /// 支付状态
    /// </summary>
    public PaymentStatus Status { get; set; }

    /// <summary>
    /// 支付金额
    /// </summary>
    public decimal Amount { get; set; }

    /// <summary>
    /// 支付时间
    /// </summary>
    public DateTime? PayTime { get; set; }

    /// <summary>
    /// 退款状态
    /// </summary>
    public RefundStatus? RefundStatus { get; set; }

    /// <summary>
    /// 退款金额
    /// </summary>
    public decimal? RefundAmount { get; set; }
}

/// <summary>
/// 退款结果
/// </summary>
public class RefundResult
{
    /// <summary>
    /// 退款ID
    /// </summary>
    public required string RefundId { get; set; }

    /// <summary>
    /// 原订单号
    /// </summary>
    public required string OrderId { get; set; }

    /// <summary>
    /// 退款单号
    /// </summary>
    public required string RefundNo { get; set; }

    /// <summary>
    /// 退款金额
    /// </summary>
    public decimal RefundAmount { get; set; }

    /// <summary>
    /// 退款状态
    /// </summary>
    public RefundStatus Status { get; set; }

    /// <summary>
    /// 退款时间
    /// </summary>
    public DateTime RefundTime { get; set; }
}
