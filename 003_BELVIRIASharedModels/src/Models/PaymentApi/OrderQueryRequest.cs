using System.ComponentModel.DataAnnotations;

namespace BELVIRIA.Shared.Models.Models.PaymentApi;

/// <summary>
/// 订单查询请求参数
/// </summary>
public class OrderQueryRequest
{
    /// <summary>
    /// 订单号
    /// </summary>
    [Required(ErrorMessage = "订单号不能为空")]
    public required string OrderId { get; set; }
}
