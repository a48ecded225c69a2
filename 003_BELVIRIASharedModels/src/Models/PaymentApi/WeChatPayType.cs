using System.ComponentModel;

namespace BELVIRIA.Shared.Models.Models.PaymentApi
{
    /// <summary>
    /// 微信支付类型
    /// </summary>
    public enum WeChatPayType
    {
        /// <summary>
        /// 扫码支付
        /// </summary>
        [Description("扫码支付")]
        NATIVE,

        /// <summary>
        /// H5支付
        /// </summary>
        [Description("H5支付")]
        MWEB,

        /// <summary>
        /// 公众号支付
        /// </summary>
        [Description("公众号支付")]
        JSAPI,

        /// <summary>
        /// APP支付
        /// </summary>
        [Description("APP支付")]
        APP
    }
}
