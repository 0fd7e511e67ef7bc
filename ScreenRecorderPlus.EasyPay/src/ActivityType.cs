/*
 * Names the promotional campaigns, each with a Description attribute as its display label. The
 * members take the default numbers, from 0 for None up to 6 for UninstallGiftBag.
 */
using System.ComponentModel;

namespace ScreenRecorderPlus.EasyPay
{
    /// <summary>
    /// 活动类型
    /// </summary>
    public enum ActivityType
    {
        [Description("None")]
        None,

        [Description("双十一活动优惠购")]
        DoubleEleven,

        [Description("双十一活动五折")]
        DoubleElevenHalf,

        [Description("十元优惠券")]
        TenCoupon,

        [Description("新人礼包")]
        NewGiftBag,

        [Description("新用户满58减20优惠券")]
        NewUserCoupon,

        [Description("求你别卸载大礼包")]
        UninstallGiftBag,
    }
}
