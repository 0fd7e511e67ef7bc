/*
 * Separates full-reduction coupons (0) from discount coupons (1), each labelled by a Description
 * attribute.
 */
using System.ComponentModel;

namespace ScreenRecorderPlus.EasyPay.Classes.Coupons
{
    /// <summary>
    /// 优惠券类型
    /// </summary>
    public enum CouponsType
    {
        [Description("满减")]
        FullReduction = 0,

        [Description("折扣")]
        Discount = 1,
    }
}
