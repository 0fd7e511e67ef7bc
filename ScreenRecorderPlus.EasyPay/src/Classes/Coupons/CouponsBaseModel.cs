/*
 * Models a time-limited coupon for data binding, so most setters raise PropertyChanged for the
 * view. Setting a start date derives the matching end date by adding a CouponsPeriod value in
 * hours. PickUp marks the coupon as taken and starts its validity at the current time.
 * CheckCouponsState then re-derives the pickup window, the expiry, the visibility and the
 * countdown digits in that order: expiry feeds visibility, and visibility gates the countdown.
 * Subclasses supply CouponsType and the discount calculation.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ScreenRecorderPlus.EasyPay.Classes.Coupons
{
    public abstract class CouponsBaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name. PickUp passes "CountdownTitle" by
        /// hand because that computed property has no setter of its own to raise the event.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        ///  优惠券类型
        /// </summary>
        public abstract CouponsType CouponsType { get; }

        /// <summary>
        /// Together with the end field below, this gives a default window from now to two days
        /// later, which matches the TwoDays default of 48 hours. Field initializers bypass the
        /// setters, so nothing is recomputed at construction.
        /// </summary>
        private DateTime avaliablePickUpStartTime = DateTime.Now;

        /// <summary>
        /// 优惠券可领取开始日期
        /// </summary>
        public DateTime AvaliablePickUpStartTime 
        {
            get { return avaliablePickUpStartTime; }
            set { 
                avaliablePickUpStartTime = value;
                // The end is derived from the period in force at this moment. Changing
                // AvaliablePickupPeriodType later does not move the end until the start is set
                // again. For example, a start of 10:00 with TwoDays (48) gives an end two days
                // later at 10:00. The start field is assigned first, so the end setter's check
                // compares against the new start and passes.
                AvaliablePickUpEndTime = avaliablePickUpStartTime.AddHours((int)AvaliablePickupPeriodType);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 可支持的领取时间类型
        /// </summary>
        public CouponsPeriod AvaliablePickupPeriodType { get; set; } = CouponsPeriod.TwoDays;

        private DateTime avaliablePickUpEndTime = DateTime.Now.AddDays(2);

        /// <summary>
        /// 优惠券可领取截止日期
        /// </summary>
        public DateTime AvaliablePickUpEndTime
        {
            get { return avaliablePickUpEndTime; }
            set
            {
                // An end equal to the start is allowed. An end earlier than the current start
                // throws and leaves the old end in place.
                if (AvaliablePickUpStartTime > value)
                {
                    throw new ArgumentOutOfRangeException("优惠券可领取开始日期不能大于截止日期");
                }

                avaliablePickUpEndTime = value;
                OnPropertyChanged();
            }
        }

        private DateTime effectiveDate = DateTime.Now;

        /// <summary>
        /// 优惠券生效日期
        /// </summary>
        public DateTime EffectiveDate
        {
            get { return effectiveDate; }
            set
            {
                effectiveDate = value;
                // Works like the pickup start: ExpireDate becomes the effective date plus
                // EffectivePeriodType hours, so a TwoDays period puts expiry 48 hours later.
                ExpireDate = effectiveDate.AddHours((int)EffectivePeriodType);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 可支持的生效时间类型
        /// </summary>
        public CouponsPeriod EffectivePeriodType { get; set; } = CouponsPeriod.TwoDays;

        private DateTime expireDate = DateTime.Now.AddDays(2);

        /// <summary>
        /// 优惠券失效期
        /// </summary>
        public DateTime ExpireDate
        {
            get { return expireDate; }
            set
            {
                if (effectiveDate > value)
                {
                    throw new ArgumentOutOfRangeException("优惠券生效日期不能大于失效日期");
                }

                expireDate = value;
                OnPropertyChanged();
            }
        }

        private double thresholdAmount = 0;

        /// <summary>
        /// 优惠券满减门驻
        /// </summary>
        public double ThresholdAmount
        {
            get { return thresholdAmount; }
            set {
                // Zero and negative values are stored as 0, which CouponsTitle treats as no
                // threshold. For example, -5 becomes 0.
                if (value <= 0)
                {
                    thresholdAmount = 0;
                }
                else
                {
                    thresholdAmount = value;
                }
                OnPropertyChanged();
            }
        }


        private bool isStackable = false;

        /// <summary>
        /// 优惠券是否支持叠加使用
        /// </summary>
        public bool IsStackable
        {
            get { return isStackable; }
            set { 
                isStackable = value;
                OnPropertyChanged();
            }
        }


        private bool isAutoPickUp = false;

        /// <summary>
        /// 优惠券是否自动领取
        /// </summary>
        public bool IsAutoPickUp
        {
            get { return isAutoPickUp; }
            set { 
                isAutoPickUp = value;
                // Turning auto pickup on also marks the coupon as picked up. It does not set
                // CanBePickup or EffectiveDate the way PickUp does. Turning it off leaves
                // IsPickedUp unchanged.
                if(isAutoPickUp)
                {
                    IsPickedUp = true;
                }
                OnPropertyChanged();
            }
        }

        private bool isPickedUp = false;

        /// <summary>
        /// 优惠券是否已经领取
        /// </summary>
        public bool IsPickedUp
        {
            get { return isPickedUp; }
            set {
                // The event is raised only when the value actually changes, so repeated state
                // checks that write the same value stay quiet.
                if (isPickedUp != value)
                {
                    isPickedUp = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool isExpired = false;

        /// <summary>
        /// 优惠券是否已过期
        /// </summary>
        public bool IsExpired
        {
            get { return isExpired; }
            set { 
                if (isExpired != value)
                {
                    isExpired = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool canBePickup = true;
        /// <summary>
        /// 优惠券是否可领取
        /// </summary>
        public bool CanBePickup
        {
            get { return canBePickup; }
            set
            {
                if (canBePickup != value)
                {
                    canBePickup = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool canBeShown = true;

        /// <summary>
        /// 优惠券是否可以展示
        /// </summary>
        public bool CanBeShown
        {
            get { return canBeShown; }
            set { 
                if (canBeShown != value)
                {
                    canBeShown = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 优惠券标题
        /// </summary>
        public String CouponsTitle
        {
            // A threshold of 58 gives the "usable from 58" title, and 0 gives the no-threshold
            // title. The title is recomputed on every read and raises no change event itself.
            get { 
                if (ThresholdAmount > 0)
                {
                    return $"优惠券-满{ThresholdAmount}可用";
                }

                return "优惠券-无门槛使用";
            }
        }

        /// <summary>
        /// 优惠券倒计时名称
        /// </summary>
        public string CountdownTitle
        {
            get { 
                // Switches the label from the pickup countdown to the use countdown once the
                // coupon is picked up.
                if(IsPickedUp)
                {
                    return "使用倒计时";
                }

                return "领取倒计时";
            }            
        }

        /// <summary>
        /// 优惠券叠加使用说明
        /// </summary>
        public String StackableText
        {
            get {
                if (IsStackable)
                {
                    return "可与其他优惠券叠加使用";
                }

                return "不可与其他优惠券叠加使用";
            }
        }

        /// <summary>
        /// What the four digit slots hold depends on the layout CaculateRemaindTime chooses, either
        /// hours to milliseconds or days to seconds.
        /// </summary>
        private string firstNum = "0";
        /// <summary>
        /// 优惠券倒计时-小时 十位数字 
        /// </summary>
        public string FirstNum
        {
            get { return firstNum; }
            set {
                if(firstNum != value)
                {
                    firstNum = value;
                    OnPropertyChanged();
                }
            }
        }

        private string secondNum = "0";

        /// <summary>
        /// 优惠券倒计时-分钟 十位数字 
        /// </summary>
        public String SecondNum
        {
            get { return secondNum; }
            set
            {
                if (secondNum != value)
                {
                    secondNum = value;
                    OnPropertyChanged();
                }
            }
        }

        private String thirdNum = "0";

        /// <summary>
        /// 优惠券倒计时-秒 十位数字 
        /// </summary>
        public String ThirdNum
        {
            get { return thirdNum; }
            set
            {
                if (thirdNum != value)
                {
                    thirdNum = value;
                    OnPropertyChanged();
                }
            }
        }

        private String fourthNum = "0";

        /// <summary>
        /// 优惠券倒计时-百分之秒 十位数字 
        /// </summary>
        public String FourthNum
        {
            get { return fourthNum; }
            set
            {
                if (fourthNum != value)
                {
                    fourthNum = value;
                    OnPropertyChanged();
                }
            }
        }

        public void PickUp()
        {
            // Does nothing unless CanBePickup is true. That flag starts as true and is kept in
            // step with the pickup window by CheckCouponsCanBePickupState.
            if (CanBePickup)
            {
                IsPickedUp = true;
                CanBePickup = false;

                //当前时间作为生效起始日期
                EffectiveDate = DateTime.Now;
                OnPropertyChanged("CountdownTitle");
            }
        }

        /// <summary>
        /// The base coupon returns 0 whatever the price is. Subclasses override this with their own
        /// rule.
        /// </summary>
        internal virtual double CaculateDiscount(double price)
        {
            return 0;
        }

        /// <summary>
        /// The order matters. Visibility reads the IsExpired value set just before it, and the
        /// countdown is skipped when the coupon is hidden.
        /// </summary>
        internal void CheckCouponsState()
        {
            CheckCouponsCanBePickupState();
            CheckCouponsExpireState();
            CheckCouponsCanBeShownState();
            CaculateRemaindTime();
        }

        private void CheckCouponsCanBePickupState()
        {
            // Once a coupon has been picked up, it can never become pickable again.
            if (IsPickedUp)
            {
                CanBePickup = false;
                return;
            }           

            var startTime = AvaliablePickUpStartTime;
            var endTime = AvaliablePickUpEndTime;
            var currTime = DateTime.Now;

            //在可领取开始时间之前
            if (currTime < startTime)
            {
                CanBePickup = false;
                return;
            }

            //在可领取截止时间之后
            if (currTime >= endTime)
            {
                CanBePickup = false;
                return;
            }

            //在可领取时间范围内
            CanBePickup = true;
        }

        private void CheckCouponsExpireState()
        {
            // Expiry is only measured after pickup, so a coupon that was never picked up keeps its
            // IsExpired value, false by default.
            if (!IsPickedUp)
                return;

            var expireDate = ExpireDate;
            var currTime = DateTime.Now;

            // A coupon is expired only when its expiry is strictly earlier than now. IsExpired
            // returns to false if ExpireDate is later moved forward.
            if (expireDate < currTime)
            {
                IsExpired = true;
            }
            else
            {
                IsExpired = false;
            }
        }

        private void CheckCouponsCanBeShownState()
        {
            //如果优惠券已失效 不可展示
            if (IsExpired)
            {
                CanBeShown = false;
                return;
            }

            var currDate = DateTime.Now;
            // An unexpired coupon, picked up or not, is hidden once the pickup window's end has
            // passed.
            if ( avaliablePickUpEndTime < currDate)
                CanBeShown = false;
            else
                CanBeShown = true;
        }

        /// <summary>
        /// 计算优惠券倒计时
        /// </summary>
        private void CaculateRemaindTime()
        {
            // A hidden coupon keeps whatever digits it showed last.
            if (!CanBeShown)
                return;

            DateTime end = AvaliablePickUpEndTime; //可领取的截止时间

            if (IsPickedUp)
                end = ExpireDate; //优惠券的失效日期

            var now = DateTime.Now;

            TimeSpan ts = end - now;

            var day = ts.Days;
            var hour = ts.Hours;
            var minute = ts.Minutes;
            var seconds = ts.Seconds;
            var milliseconds = ts.Milliseconds;

            // Under two days, the days are folded into hours. For example, 1 day 5 h 3 m 7 s 250
            // ms gives "29", "03", "07", "250". From two days on, 3 days 4 h 5 m 6 s gives "03",
            // "04", "05", "06".
            if (day < 2)
            {
                hour += day * 24;
                FirstNum = $"{hour:D2}";
                SecondNum = $"{minute:D2}";
                ThirdNum = $"{seconds:D2}";
                FourthNum = $"{milliseconds:D3}";
            }
            else
            {
                FirstNum = $"{day:D2}";
                SecondNum = $"{hour:D2}";
                ThirdNum = $"{minute:D2}";
                FourthNum = $"{seconds:D2}";
            }
        }
    }
}
