/*
 * A coupon that takes a fixed amount off the price. A negative DiscountAmount is ignored by the
 * setter, which keeps the previous value.
 */
namespace ScreenRecorderPlus.EasyPay.Classes.Coupons
{
    public class FullReductionCouponsModel:CouponsBaseModel
    {
        public override CouponsType CouponsType => CouponsType.FullReduction;

        private double discountAmount = 0;

        /// <summary>
        /// 优惠券折扣金额
        /// </summary>
        public double DiscountAmount
        {
            get { return discountAmount; }
            set {
                if (value < 0) return;
                discountAmount = value;
                OnPropertyChanged();
            }
        }
        internal override double CaculateDiscount(double price)
        {
            // For example, a price of 58 with 20 off gives 38. There is no floor, so a price of 10
            // gives -10.
            var realyPrice = price-DiscountAmount;

            return realyPrice;
        }
    }
}
