using System.ComponentModel;

namespace BELVIRIA.Shared.Models.Models.PaymentApi
{
    /// <summary>
    /// 支付状态
    /// </summary>
    public enum PaymentStatus
    {
        /// <summary>
        /// 待支付
        /// </summary>
        [Description("待支付")]
        NOTPAY,

        /// <summary>
        /// 支付成功
        /// </summary>
        [Description("支付成功")]
        SUCCESS,

        /// <summary>
        /// 已关闭
        /// </summary>
        [Description("已关闭")]
        CLOSED,

        /// <summary>
        /// 已退款
        /// </summary>
        [Description("已退款")]
        REFUNDED,

        /// <summary>
        /// 支付失败
        /// </summary>
        [Description("支付失败")]
        FAILED
    }
}
