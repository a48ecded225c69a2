using System.ComponentModel;

namespace BELVIRIA.Shared.Models.Models.PaymentApi
{
    /// <summary>
    /// 支付宝支付类型
    /// </summary>
    public enum AlipayType
    {
        /// <summary>
        /// 电脑网站支付
        /// </summary>
        [Description("电脑网站支付")]
        PAGE,

        /// <summary>
        /// 手机网站支付
        /// </summary>
        [Description("手机网站支付")]
        WAP,

        /// <summary>
        /// APP支付
        /// </summary>
        [Description("APP支付")]
        APP
    }
}
