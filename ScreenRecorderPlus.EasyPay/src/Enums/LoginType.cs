/*
 * Login methods in the Enums namespace. LenovoLY is 0, Wechat 1 and ALI 2, which differs from the
 * numbering of the other LoginType.
 */
using System.ComponentModel;

namespace ScreenRecorderPlus.EasyPay.Enums
{
    public enum LoginType
    {
        [Description("联想账户")]
        LenovoLY = 0,
        /// <summary>
        /// 微信
        /// </summary>
        [Description("微信")]
        Wechat,
        /// <summary>
        /// 支付宝
        /// </summary>
        [Description("支付宝")]
        ALI
    }
}
