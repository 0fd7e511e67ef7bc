/*
 * Backs a coupon offer panel in the payment flow. It decides whether the coupon banner is visible,
 * supplies the discount caption and the QR-code margin, and handles the coupon pickup click.
 * Several getters recompute their value from global payment settings on every read, so raising a
 * property change is how the view picks up new global state.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.Coupons;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using System;
using System.Security.Cryptography;
using System.Windows;
using Windows.Devices.Input;


namespace ScreenRecorderPlus.EasyPay.ViewModels.TorlaVex
{
    public class RetentionViewModel : ViewModelBase
    {
       
        #region 绑定内容
        /// <summary>
        /// 支付固定边距为102，联想模式为90，用于平面适配隐藏二维码里的屏蔽物
        /// </summary>
        string payLenveoMarge;
        /// <summary>
        /// The getter overwrites the field from IsLenveoMode on each read, so a value passed to the
        /// setter lasts only until the next read. The strings are WPF Thickness values in
        /// left,top,right,bottom order; for example, Lenovo intermodal mode puts 90 on the left.
        /// </summary>
        public string PayLenveoMarge
        {
            get
            {
                //对联想模式下的 支付二维码位置作偏移处理
                if (IsLenveoMode)
                    payLenveoMarge = "90,0,0,9";
                else
                    payLenveoMarge = "102,0,0,9";
                return payLenveoMarge;
            }
            set
            {
                payLenveoMarge = value;
                RaisePropertyChanged<string>(() => PayLenveoMarge);
            }
        }
        /// <summary>
        /// Captured from PaymentConfig.ServicesPlatform when the view model is created; a later
        /// change to that setting does not update it.
        /// </summary>
        private bool isLenveoMode = PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal;// 是否为混合模式
        /// <summary>
        /// 混合模式
        /// </summary>
        public bool IsLenveoMode
        {
            get => isLenveoMode;
            set
            {
                isLenveoMode = value;
                RaisePropertyChanged(() => IsLenveoMode);
            }
        }
        bool isDisCountBPlane = false;
        /// <summary>
        /// 是否领取了优惠券
        /// </summary>
        public bool IsDisCountBPlane
        {
            // Reads always return false, whatever was assigned, so every refresh of this binding
            // shows the not-received state.
            get
            {
                isDisCountBPlane = false;
                return isDisCountBPlane;
            }
            set
            {
                isDisCountBPlane = value;
                RaisePropertyChanged("IsDisCountBPlane");
            }
        }
        string userDisCountsTrip;
        /// <summary>
        /// 优惠提示信息
        /// </summary>
        public string UserDisCountsTrip
        {
            // Rebuilt on each read: normally the caption carries the discount amount 210, but it
            // is empty while Double12ActiveRole is "a" and PaymentConfig.TimeRemaining is above
            // zero.
            get 
            {
                userDisCountsTrip = string.Format("「共优惠{0},", 210);
                //双旦活动按钮置空
                if ("a".Equals(EasyPayHelper.Double12ActiveRole) && PaymentConfig.TimeRemaining > new TimeSpan(0))
                {
                    userDisCountsTrip = "";
                }
                return userDisCountsTrip; 
            }
            set
            {
                userDisCountsTrip = value;
                RaisePropertyChanged(() => UserDisCountsTrip);
            }
        }

        /// <summary>
        /// 每日折扣前的价格
        /// </summary>
        string priceBeforeDiscount;
        public string PriceBeforeDiscount
        { 
            get => priceBeforeDiscount;
            set
            {
                priceBeforeDiscount = value;
                RaisePropertyChanged(() => PriceBeforeDiscount);
            }
        }
        /// <summary>
        /// Starts collapsed and is only ever set to Visible in this class, so once shown the banner
        /// stays shown for the life of this view model.
        /// </summary>
        Visibility usedPromotionVisibility = Visibility.Collapsed;
        /// <summary>
        /// 优惠券是否显示
        /// </summary>
        public Visibility UsedPromotionVisibility
        {
            get => usedPromotionVisibility;
            set
            {
                usedPromotionVisibility = value;
                RaisePropertyChanged(() => UsedPromotionVisibility);
            }
        }

        #endregion

        #region 绑定命令
        /// <summary>
        /// 强制电脑光针对强制弹出窗口进行领取优惠券操作
        /// </summary>
        public RelayCommand CouponsPickupCmd { get; set; }
        #endregion

        #region 公共操作
        public RetentionViewModel()
        {
            CouponsPickupCmd = new RelayCommand(PickupCoupons);

            // The banner logic runs from the constructor only when ActiveModel.ActiveOpen is
            // false; otherwise the banner keeps its collapsed default.
            if (!EasyPayHelper.ActiveModel.ActiveOpen)
            {
                ShowTrip();
            }
        }
        public void ShowTrip()//15分钟惊喜优惠劵  保留活动显示
        { 
            // A TimeRemaining of zero counts as expired, so nothing is shown from then on.
            if (PaymentConfig.TimeRemaining > new TimeSpan(0))
            {
                //A，B端混合路由专用，B端只有12双旦和90%的优惠了，所以自动展示优惠劵显示。其他端还是依据正常活动
                if ("b".Equals(EasyPayHelper.UsetRole))
                {
                    // Role "b" sees the banner on any of these fourteen platforms; a platform not
                    // listed leaves it collapsed for that role.
                    if (PaymentConfig.ServicesPlatform == PayServicesPlatform.SEM
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.Huawei
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.QH360SEM
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.Put
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.TJ
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.OB
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.ALD
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.Tencent
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.Lenovo
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.YS2345
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.BaoYing
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.Onlinedown
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.Qihu360)
                    {
                        UsedPromotionVisibility = Visibility.Visible;
                    }
                }
                // Tencent shows the banner for every role, not only "b", as long as time remains.
                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.Tencent)
                {
                    UsedPromotionVisibility = Visibility.Visible;
                }

            }
        }
        /// <summary>
        /// Handles the coupon pickup click: role "b" saves the ticket, the view is refreshed, and
        /// first-time pickups also broadcast a message.
        /// </summary>
        public void PickupCoupons()
        {
            // The receive state is read before role "b" saves the ticket, so wasReceived reflects the state
            // before this click.
            bool wasReceived = CouponsConfig.IsReceiveDisCounts();
            //A，B端混合路由专用，B端只有12双旦和90%的优惠了，所以自动领取优惠卷。其他端还是依据正常活动
            if ("b".Equals(EasyPayHelper.UsetRole))
            {
                CouponsConfig.SaveReciveTicket();
            }

            // Raised on every click; since the getter returns false, the bound view reads false
            // again.
            RaisePropertyChanged("IsDisCountBPlane");
            // Only a pickup with no earlier received ticket sends "0" on the "ReciverTicket" token
            // and refreshes the caption; after role "b" has saved a ticket, later clicks do
            // neither. Roles other than "b" save nothing, so they send the message on every click
            // until a ticket is recorded elsewhere.
            if (!wasReceived)
            {
                Messenger.Default.Send("0", "ReciverTicket");
                RaisePropertyChanged(()=> UserDisCountsTrip);
            }
        }
        #endregion

    }
}
