using System.ComponentModel;

namespace BELVIRIA.Shared.Models.Models.PaymentApi
{
    /// <summary>
    /// 退款状态
    /// </summary>
    public enum RefundStatus
    {
        /// <summary>
        /// 退款中
        /// </summary>
        [Description("退款中")]
        PROCESSING,

        /// <summary>
        /// 退款成功
        /// </summary>
        [Description("退款成功")]
        SUCCESS,

        /// <summary>
        /// 退款失败
        /// </summary>
        [Description("退款失败")]
        FAILED
    }
}
