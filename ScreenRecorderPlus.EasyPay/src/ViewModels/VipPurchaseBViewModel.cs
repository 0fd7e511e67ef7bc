/*
 * View model for a membership purchase dialog. It builds the price list from the product response,
 * keeps the selected tier, and shows a payment QR code for that tier. OnLoad must run first: it
 * reads the A/B group, builds the items, subscribes to countdown, login and messenger events, and
 * sets the login status. Setting the login status, choosing a tier or choosing a payment channel
 * each go back through GeneratedQRCode. QR results are cached in the shared EasyPayHelper.QRCodes
 * list, so reopening the dialog for the same tier and price reuses the earlier code. Closing
 * detaches the countdown handler and sets Result when the user turns out to be a VIP.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.EasyPay.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Application = System.Windows.Application;

namespace ScreenRecorderPlus.EasyPay.ViewModels
{
    /// <summary>
    /// Implements IDialogResultable&lt;bool&gt; so a HandyControl dialog host can read Result and
    /// call CloseAction when the dialog is dismissed.
    /// </summary>
    public class VipPurchaseBViewModel : ViewModelBase, IDialogResultable<bool>
    {
        /// <summary>
        /// Holds the last product response, or null while nothing has loaded. GeneratePrivilege
        /// overwrites each item's price in it with the locally chosen amount, and OnClose passes
        /// that same object to the retain dialog.
        /// </summary>
        public TorlaVexProductResponse PriceResult;

        private TimeSpan countDownTimeSpan;
        private LoginStatus loginStatus;
        /// <summary>
        /// Starts from the logged-in user's id at construction, or null when no one is logged in;
        /// LenvoLoginAction refreshes it after a login.
        /// </summary>
        private string uerName = PaymentConfig.NPUser?.realUserId;
        private bool isDispalyLoginView;
        private double _marginRight = 14;
        private string source = "直接购买";
        private bool isAliPay;
        private bool isWechatPay = true;
        private bool isShowProgressBar;
        public PrivilegeStatus getPrivilegeStatus;
        /// <summary>
        /// Shown coupon amount. It is recomputed from the recommended item and on tier changes, and
        /// keeps its previous value whenever either price string fails to parse.
        /// </summary>
        private double priceDiscountCoupon = 50;
        private System.Windows.Media.Imaging.BitmapImage qRCode;
        private bool purchaseDoubleClickPrevent;
        /// <summary>
        /// True for A/B group "b". It selects the pricing table in GeneratePrivilege, so OnLoad
        /// sets it before any prices are built.
        /// </summary>
        private bool _isTestObject;
        /// <summary>
        /// Starts true through the field, not the setter, so no price rebuild happens at
        /// construction.
        /// </summary>
        private bool isUseCoupon = true;

        /// <summary>
        /// Set to true only on the paths that close because the user is already a VIP or because
        /// the save-limit message arrived.
        /// </summary>
        public bool Result { get; set; }
        /// <summary>
        /// Supplied by the dialog host; every close path uses a null-conditional call, so a missing
        /// action is ignored.
        /// </summary>
        public Action CloseAction { get; set; }

        public TimeSpan CountDownTimeSpan
        {
            get { return countDownTimeSpan; }
            set { Set(ref countDownTimeSpan, value); }
        }

        public LoginStatus UserLoginStatus
        {
            get
            {
                return loginStatus;
            }
            // Uses a plain assignment with no equality check, so every assignment, even of the
            // same value, raises the notifications and requests a new QR code for the current
            // platform's channel.
            set
            {
                loginStatus = value;
                RaisePropertyChanged("IsShowCircleProgress");
                RaisePropertyChanged("IsShowReadyBuy");
                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.EvritraIntermodal)
                {
                    GeneratedQRCode(LoginType.EvritraLY);
                }
                else
                {
                    GeneratedQRCode(LoginType.Wechat);
                }

            }
        }

        public bool IsDispalyLoginView
        {
            get
            {
                return isDispalyLoginView;
            }
            set
            {
                Set(ref isDispalyLoginView, value);
            }
        }

        /// <summary>
        /// Bound list of tiers. GeneratePrivilege clears and refills it, and items appear in
        /// descending buyCount order because the source data is sorted first.
        /// </summary>
        public ObservableCollection<PurchaseItem> PurchaseItems { get; set; } = new ObservableCollection<PurchaseItem>();

        public string UserName
        {
            get
            {
                return uerName;
            }
            set
            {
                Set(ref uerName, value);
            }
        }

        public double MarginRight
        {
            get
            {
                return _marginRight;
            }
            set
            {
                Set(ref _marginRight, value);
            }
        }

        public string Source { get; set; }

        public bool IsAliPay
        {
            get
            {
                return isAliPay;
            }
            set
            {
                Set(ref isAliPay, value);
            }
        }

        public bool IsWechatPay
        {
            get
            {
                return isWechatPay;
            }
            set
            {
                Set(ref isWechatPay, value);
            }
        }



        /// <summary>
        /// Anonymous objects, so a binding can only reach HeadImage, Ask, Question and Answer by
        /// property name; nothing here changes the list after construction.
        /// </summary>
        public List<object> AskLists { get; set; } = new List<object>() {
            new { HeadImage="pack://application:,,,/ScreenRecorderPlus.EasyPay;component/Resource/Images/Image/vip_user_icon.png",Ask = "这个永久是付完钱之后，一直可以用吗？", Question="pack://application:,,,/EasyPay;component/Image/vip_user_icon1.png", Answer = "是的，我都用了好几年了，没有再付过钱，一直新增功能，也没有额外收费。" },
            new { HeadImage="pack://application:,,,/ScreenRecorderPlus.EasyPay;component/Resource/Images/Image/vip_user_icon2.png",Ask = "录制效果好吗？", Question="pack://application:,,,/ScreenRecorderPlus.EasyPay;component/Resource/Images/Image/vip_user_icon3.png", Answer = "效果还挺好的，我觉得很清晰，网上很多都有广告，还会往电脑里面装很多垃圾软件和病毒，这个很干净很放心。" },
            new { HeadImage="pack://application:,,,/ScreenRecorderPlus.EasyPay;component/Resource/Images/Image/vip_user_icon4.png",Ask = "买了会员后，会不会有问题没人搭理？", Question="pack://application:,,,/ScreenRecorderPlus.EasyPay;component/Resource/Images/Image/vip_user_icon5.png", Answer = "之前用久了忘记会员账号，直接扫软件内的二维码在公众号找客服，立马就有人回复很快就给我找回了，有耐心人也热情，挺好的。" },
            new { HeadImage="pack://application:,,,/ScreenRecorderPlus.EasyPay;component/Resource/Images/Image/vip_user_icon6.png",Ask = "会员买了之后可以几台设备用呢？", Question="pack://application:,,,/ScreenRecorderPlus.EasyPay;component/Resource/Images/Image/vip_user_icon7.png", Answer = "没看到有限制，我工作有几台电脑，目前共用一个会员都没有限制，都能同时用。" },
        };

        public bool IsShowProgressBar
        {
            get { return isShowProgressBar; }
            set
            {
                Set(ref isShowProgressBar, value);
            }
        }

        public double PriceDiscountCoupon
        {
            get
            {
                return priceDiscountCoupon;
            }
            set
            {
                Set(ref priceDiscountCoupon, value);
            }
        }

        public System.Windows.Media.Imaging.BitmapImage QRCode
        {
            get { return qRCode; }
            set
            {
                Set(ref qRCode, value);
            }
        }

        public string PayChannel { get; set; }

        public string PurchaseOrder { get; set; }

        public RelayCommand LoadCommand { get; set; }
        public RelayCommand CloseCommand { get; set; }
        public RelayCommand LoginCommand { get; set; }
        public RelayCommand ContactUsCommand { get; set; }
        public RelayCommand AliPayCommand { get; set; }
        public RelayCommand WechatCommand { get; set; }
        public RelayCommand SwellImmediatelyCommand { get; set; }
        public RelayCommand PriceSelectionChangeCommand { get; set; }

        #region 使用特权
        /// <summary>
        /// Setter assigns without an equality check and always raises three notifications,
        /// including the derived IsShowVIPPrivilege.
        /// </summary>
        public PrivilegeStatus GetPrivilegeStatus
        {
            get
            {
                return getPrivilegeStatus;
            }
            set
            {
                getPrivilegeStatus = value;
                RaisePropertyChanged("IsShowCircleProgress");
                RaisePropertyChanged("IsShowReloading");
                RaisePropertyChanged(nameof(IsShowVIPPrivilege));
            }
        }
        public PurchaseItem PreviousSelectedPurchaseItem { get; set; }
        private PurchaseItem selectedPurchaseItem;
        /// <summary>
        /// Setting the same item again raises no change, because Set compares values first.
        /// </summary>
        public PurchaseItem SelectedPurchaseItem
        {
            get { return selectedPurchaseItem; }
            set
            {
                Set(ref selectedPurchaseItem, value);
                System.Console.WriteLine(value?.Price);
            }
        }

        public bool IsShowVIPPrivilege => GetPrivilegeStatus == PrivilegeStatus.Suc;
        #endregion

        /// <summary>
        /// Plain flag with no change notification, so a bound control never sees an update to it.
        /// </summary>
        public bool PurchaseDoubleClickPrevent
        {
            get
            {
                return purchaseDoubleClickPrevent;
            }
            set
            {
                purchaseDoubleClickPrevent = value;
            }
        }

        private int VipPageShowTimes { get; set; }

        /// <summary>
        /// Each change rebuilds the whole price list, which re-selects the top tier and asks for a
        /// QR code for it.
        /// </summary>
        public bool IsUseCoupon
        {
            get
            {
                return isUseCoupon;
            }
            set
            {
                Set(ref isUseCoupon, value);
                GetPricesByTimePeriod(IsUseCoupon);
            }
        }

        /// <summary>
        /// Only command wiring happens here. Events, the A/B flag and prices stay unset until
        /// LoadCommand runs OnLoad; SwellImmediatelyCommand is not assigned and stays null.
        /// </summary>
        public VipPurchaseBViewModel()
        {
            LoadCommand = new RelayCommand(OnLoad);
            CloseCommand = new RelayCommand(OnClose);
            LoginCommand = new RelayCommand(Login);
            AliPayCommand = new RelayCommand(OnAliPay);
            WechatCommand = new RelayCommand(OnWechat);
            PriceSelectionChangeCommand = new RelayCommand(PriceSelectionChange);
            ContactUsCommand = new RelayCommand(() => { CloseAction?.Invoke(); EasyPayHelper.GoToContactUs(); });
        }

        /// <summary>
        /// Sends two visit tracking calls, then records the first-visit time in the registry, then
        /// wires the timer and events, then builds prices and QR state.
        /// </summary>
        public void OnLoad()
        {
            EasyPayHelper.SendBDSemDelegate?.Invoke(BDConvertType.VIPVisit, "");

            EasyPayHelper.SendCustomDataDelegate?.Invoke("录屏-进入VIP", "VIP访问");

            // With no stored value, the current time is written as the first visit.
            if (string.IsNullOrEmpty(UserConfigureHelper.GetRegistryKeyValue("vippage_lasttime")?.ToString()))
            {
                // 如果没有，则设置当前时间为第一次进入时间
                UserConfigureHelper.SetRegistryKey("vippage_lasttime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            else
            {
                // An unparseable stored value is left untouched and is never replaced on later
                // loads.
                if (DateTime.TryParse(UserConfigureHelper.GetRegistryKeyValue("vippage_lasttime")?.ToString(), out DateTime lastTime))
                {
                    // Refreshes only when the stored time is over a day old. For example, a value
                    // stored 25 hours ago is replaced, while one stored 23 hours ago stays.
                    if (lastTime.AddDays(1) < DateTime.Now)
                    {
                        // 如果已经过去超过了 24 小时，则更新第一次进入时间
                        UserConfigureHelper.SetRegistryKey("vippage_lasttime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                }
            }

            GetLoginMessage();
            CountdownHelper.StartTimer();
            // The handler is attached after StartTimer, so the first tick may already have passed;
            // CancelEventRegistration later removes only this handler.
            CountdownHelper.CountdownTask += CountdownHelper_CountdownTask;
            EasyPayHelper.LoginStatusChanged += DefaultAccount_CurrentLoginStatusChanged;

            // Must run before GetPricesByTimePeriod, because GeneratePrivilege branches on this
            // flag for every tier.
            _isTestObject = "b".Equals(EasyPayHelper.ABEvritraNewVip);
            MarginRight = _isTestObject ? 8 : 14;

            GetPricesByTimePeriod(IsUseCoupon);

            // Message tokens "LenvoLogin" and "CloseSaveVideoLimit" route the messenger's string
            // messages to the two handlers below.
            Messenger.Default.Register(this, "LenvoLogin", new Action<string>(LenvoLoginAction));
            Messenger.Default.Register(this, "CloseSaveVideoLimit", new Action<string>(CloseSaveVideoLimitAction));
            // The assignment goes through the setter, so a QR request follows even if
            // GeneratePrivilege already made one.
            UserLoginStatus = (PaymentConfig.NPUser != null ? LoginStatus.Suc : LoginStatus.Failed);

            // Shows the login view exactly when there is no user; GeneratedQRCode also turns it on
            // for that case.
            IsDispalyLoginView = PaymentConfig.NPUser == null;

        }

        /// <summary>
        /// Dispatcher.Invoke runs synchronously on the UI thread, so the dialog is closed before
        /// this handler returns to the messenger.
        /// </summary>
        private void CloseSaveVideoLimitAction(string msg)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                CancelEventRegistration();
                Result = true;
                CloseAction?.Invoke();
            });
        }

        /// <summary>
        /// Reacts only to the string "1"; any other value, including null, is ignored.
        /// </summary>
        public void LenvoLoginAction(string statue)
        {
            // The UI work is marshalled with CheckBeginInvokeOnUI because the message can arrive
            // on a non-UI thread. The status assignment triggers a QR request, and a VIP user then
            // closes the dialog with Result true.
            if ("1".Equals(statue))
            {
                // this方法中  只有注册  UI显示状态相关的   逻辑的请放到 EasyPayHelper的注册方法中
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    IsDispalyLoginView = false;
                    UserName = PaymentConfig.NPUser?.realUserId;
                    UserLoginStatus = LoginStatus.Suc;
                    if (PaymentConfig.NPUser != null && PaymentConfig.NPUser.isVip)
                    {
                        CancelEventRegistration();
                        Result = true;
                        CloseAction?.Invoke();
                    }
                });

            }
        }

        /// <summary>
        /// The isUseCoupon argument is not passed on; GeneratePrivilege reads the IsUseCoupon
        /// property itself.
        /// </summary>
        private async void GetPricesByTimePeriod(bool isUseCoupon)
        {
            GeneratePrivilege();
        }

        #region
        /// <summary>
        /// Opens the personal center with the main window as owner, then checks the user state as
        /// soon as that call returns. A VIP closes with Result true; any other logged-in user gets
        /// a new channel QR code.
        /// </summary>
        public async void Login()
        {
            EasyPayHelper.ShowPersonalCenterWindow(true, Application.Current.MainWindow);
            if (PaymentConfig.NPUser != null && PaymentConfig.NPUser.isVip)
            {
                CancelEventRegistration();
                Result = true;
                CloseAction?.Invoke();
            }
            else if (PaymentConfig.NPUser != null)
            {
                // Always requests the channel QR code here, even on the EvritraIntermodal
                // platform.
                GeneratedQRCode(LoginType.Wechat);
            }
        }

        /// <summary>
        /// Copies each countdown tick into the bound property until CancelEventRegistration
        /// detaches it.
        /// </summary>
        private void CountdownHelper_CountdownTask(TimeSpan obj)
        {
            CountDownTimeSpan = obj;
        }

        private void DefaultAccount_CurrentPrivilegeStatusChanged(PrivilegeStatus obj)
        {
            GetPrivilegeMessage();
        }

        /// <summary>
        /// Attached to EasyPayHelper.LoginStatusChanged in OnLoad. CancelEventRegistration does not
        /// detach it.
        /// </summary>
        private void DefaultAccount_CurrentLoginStatusChanged()
        {
            GetLoginMessage();
        }

        public void GetLoginMessage()
        {
        }

        public void GetPrivilegeMessage()
        {

        }

        /// <summary>
        /// Fetches products and maps each known buyCount to a display item. It then marks the
        /// longest tier as recommended, derives the coupon from it, selects that tier and requests
        /// its QR code. When the response or its data is null, PriceResult stays null and the
        /// existing items are kept.
        /// </summary>
        public void GeneratePrivilege()
        {
            PriceResult = null;
            // The false argument is passed to Utils.GetTorlaVexProductInfos unchanged.
            TorlaVexProductResponse powerProductInfos = Utils.GetTorlaVexProductInfos(false);
            if (powerProductInfos != null && powerProductInfos.data != null)
            {
                PriceResult = powerProductInfos;
                RaisePropertyChanged("IsShowDiscount");
                RaisePropertyChanged("IsShowDiscountNative");
                RaisePropertyChanged("IsShowDiscountMicrosoft");
                PurchaseItems.Clear();
                // Descending order means the loop adds tiers 13, 12, 6 and 3 in that order, and
                // any duplicate buyCount produces a second item.
                powerProductInfos.data = powerProductInfos.data.OrderByDescending(d => d.buyCount).ToList();
                foreach (var item in powerProductInfos.data)
                {
                    // buyCount values other than 13, 12, 6 and 3 produce no item.
                    switch (item.buyCount)
                    {
                        case 13:
                            if (_isTestObject)
                            {
                                // Group "b" permanent tier shows 198 against 598, so the tag and
                                // the derived coupon are both 400.
                                item.price = 198;
                                PurchaseItems.Add(new PurchaseItem()
                                {
                                    Price = $"¥{item.price}",
                                    RealPrice = item.price.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                    Name = "终身VIP",
                                    StoreID = item.functionId,
                                    Subject = item.subject,
                                    VIPType = item.buyCount,
                                    OriginalPrice = "¥598.00",
                                    IsShowTag = true,
                                    DisplayPrice = $"¥{item.price}",
                                    TagText = "立减400",
                                    Describe = "折合: ￥0.01元/天"

                                });
                            }
                            else
                            {
                                item.price = 98;
                                // With the coupon, the item shows 98 with a tag. Without it, the
                                // price becomes 98 + 100 = 198, and no DisplayPrice, no shown tag
                                // and an empty OriginalPrice are set.
                                if (IsUseCoupon)
                                    PurchaseItems.Add(new PurchaseItem()
                                    {
                                        Price = "¥" + item.price,
                                        RealPrice = item.price.ToString(),
                                        Name = "永久",
                                        StoreID = item.functionId,
                                        Subject = item.subject,
                                        VIPType = item.buyCount,
                                        Describe = "折合: ￥0.01元/天",
                                        OriginalPrice = IsUseCoupon ? $"¥198" : "",
                                        IsShowTag = true,
                                        TagText = $"立减{Convert.ToInt32(100)}",
                                        DisplayPrice = "¥" + item.price
                                    });
                                else
                                    PurchaseItems.Add(new PurchaseItem()
                                    {
                                        Price = "¥" + (item.price + 100).ToString(),
                                        RealPrice = (item.price + 100).ToString(),
                                        Name = "永久",
                                        Subject = item.subject,
                                        StoreID = item.functionId,
                                        VIPType = item.buyCount,
                                        Describe = "折合: ￥0.01元/天",
                                        OriginalPrice = IsUseCoupon ? $"¥198" : "",
                                        TagText = $"立减{Convert.ToInt32(100)}",
                                    });
                            }
                            break;
                        // Per-day text for the yearly tier divides the price by 360 and rounds it
                        // to two decimals.
                        case 12:
                            if (_isTestObject)
                            {
                                item.price = 128;
                                PurchaseItems.Add(new PurchaseItem()
                                {
                                    Price = $"¥{item.price}",
                                    RealPrice = item.price.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                    Name = "一年VIP",
                                    StoreID = item.functionId,
                                    Subject = item.subject,
                                    VIPType = item.buyCount,
                                    DisplayPrice = $"¥{item.price}",
                                    Describe = $"折合:{Math.Round(item.price / 360, 2)}元/天",
                                    OriginalPrice = "¥168.00",
                                    TagText = "立减40.00"
                                });
                            }
                            else
                            {
                                // Non-test yearly price is fixed at 90, with OriginalPrice also
                                // 90.
                                item.price = 90;

                                PurchaseItems.Add(new PurchaseItem()
                                {
                                    Price = "¥" + item.price.ToString(),
                                    RealPrice = item.price.ToString(),
                                    Name = "年度",
                                    StoreID = item.functionId,
                                    VIPType = item.buyCount,
                                    Describe = $"折合: ￥{Math.Round(item.price / 360, 2)}元/天",
                                    OriginalPrice = $"¥{90}",
                                    Subject = item.subject,
                                    DisplayPrice = "¥" + item.price,
                                    TagText = $"立减{Convert.ToInt32(30)}",
                                });
                            }
                            break;
                        // Only group "b" gets a half-year item; the other group adds nothing for
                        // buyCount 6.
                        case 6:
                            if (_isTestObject)
                            {
                                item.price = 78;
                                PurchaseItems.Add(new PurchaseItem()
                                {
                                    Price = $"¥{item.price}",
                                    RealPrice = item.price.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                    Name = "半年VIP",
                                    StoreID = item.functionId,
                                    Subject = item.subject,
                                    VIPType = item.buyCount,
                                    DisplayPrice = $"¥{item.price}",
                                    Describe = $"折合：{Math.Round(item.price / 360, 2)}元/天",
                                    OriginalPrice = "¥98.00",
                                    TagText = "立减20"
                                });
                            }
                            break;
                        case 3:
                            if (_isTestObject)
                            {
                                item.price = 48;
                                PurchaseItems.Add(new PurchaseItem()
                                {
                                    Price = $"¥{item.price}",
                                    RealPrice = item.price.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                    Name = "三个月",
                                    StoreID = item.functionId,
                                    Subject = item.subject,
                                    VIPType = item.buyCount,
                                    DisplayPrice = $"¥{item.price}",
                                    Describe = $"折合:{Math.Round(item.price / 360, 2)}元/天",
                                    OriginalPrice = "¥68.00",
                                    TagText = "立减20"
                                });
                            }
                            else
                            {
                                // Quarterly per-day text divides by 90, so 45 gives 0.5, and the
                                // tag text is empty.
                                item.price = 45;
                                PurchaseItems.Add(new PurchaseItem()
                                {
                                    Price = "¥" + item.price.ToString(),
                                    RealPrice = item.price.ToString(),
                                    Name = "季度",
                                    Subject = item.subject,
                                    StoreID = item.functionId,
                                    VIPType = item.buyCount,
                                    Describe = $"折合: ￥{Math.Round(item.price / 90, 2)}元/天",
                                    OriginalPrice = $"¥{45}",
                                    DisplayPrice = "¥" + item.price,
                                    TagText = $""
                                });
                            }
                            break;
                    }
                }

                // 推荐选中
                var recommend = PurchaseItems?.OrderByDescending(x => x.VIPType)?.FirstOrDefault();
                // The recommended item is the highest VIPType, normally the permanent tier 13.
                // With the coupon, 198 − 98 gives 100; in group "b", 598 − 198 gives 400. Without
                // the coupon, the null DisplayPrice fails to parse and the coupon value is kept.
                if (recommend != null)
                {
                    recommend.IsRecommand = true;
                    if (double.TryParse(recommend.DisplayPrice?.Replace("¥", ""), out double displayPrice) &&
                        double.TryParse(recommend.OriginalPrice?.Replace("¥", ""), out double originalPrice))
                    {
                        PriceDiscountCoupon = originalPrice - displayPrice;
                    }
                }
                // Uses the same ordering as the recommendation, so the recommended tier starts
                // selected and is the tier the following QR request uses.
                SelectedPurchaseItem = PurchaseItems?.OrderByDescending(x => x.VIPType)?.FirstOrDefault();
                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.EvritraIntermodal)
                {
                    GeneratedQRCode(LoginType.EvritraLY);
                }
                else
                {
                    GeneratedQRCode(LoginType.Wechat);
                }
            };
        }
        #endregion
        /// <summary>
        /// Invokes CloseAction before detaching the countdown. When items exist, it then shows a
        /// retain dialog on the "MainWindow" token, seeded with this PriceResult.
        /// </summary>
        public async void OnClose()
        {
            CloseAction?.Invoke();
            CancelEventRegistration();
            // With no items, such as after a failed product load, the close path ends without the
            // retain dialog.
            if (PurchaseItems.Count > 0)
            {
                var results = await (Dialog.Show(new RetainBTestView(), "MainWindow").Initialize<RetainBTestViewModel>(x =>
                {
                    x.EnterVipViewLocation = "挽留";
                    x.PriceResult = PriceResult;
                    x.Source = "挽留";
                })).GetResultAsync<bool>();
            }
        }
        /// <summary>
        /// Runs after the selection changes. It first requests a QR code for the new tier, then
        /// updates the coupon for the permanent tier only.
        /// </summary>
        public void PriceSelectionChange()
        {
            if (PaymentConfig.ServicesPlatform == PayServicesPlatform.EvritraIntermodal)
            {
                GeneratedQRCode(LoginType.EvritraLY);
            }
            else
            {
                GeneratedQRCode(LoginType.Wechat);
            }

            if (SelectedPurchaseItem != null)
            {
                if (SelectedPurchaseItem.VIPType == 13)
                {
                    // Uses the same A/B check as OnLoad. For group "b", a permanent item gives 598
                    // − 198 = 400.
                    if ("b".Equals(EasyPayHelper.ABEvritraNewVip))
                    {
                        if (double.TryParse(SelectedPurchaseItem.DisplayPrice.Replace("¥", ""), out double displayPrice) &&
                        double.TryParse(SelectedPurchaseItem.OriginalPrice.Replace("¥", ""), out double originalPrice))
                        {
                            PriceDiscountCoupon = originalPrice - displayPrice;
                        }
                    }
                    else
                    {
                        // The other group uses a fixed 100, the same amount as the coupon tag,
                        // even when the coupon is off.
                        PriceDiscountCoupon = 100;
                    }
                }
            }
        }

        /// <summary>
        /// On EvritraIntermodal both payment buttons request the EvritraLY code; elsewhere this
        /// button requests Alipay.
        /// </summary>
        public void OnAliPay()
        {
            if (PaymentConfig.ServicesPlatform == PayServicesPlatform.EvritraIntermodal)
            {
                GeneratedQRCode(LoginType.EvritraLY);
            }
            else
            {
                GeneratedQRCode(LoginType.Alipay);
            }
        }

        public void OnWechat()
        {
            if (PaymentConfig.ServicesPlatform == PayServicesPlatform.EvritraIntermodal)
            {
                GeneratedQRCode(LoginType.EvritraLY);
            }
            else
            {
                GeneratedQRCode(LoginType.Wechat);
            }

        }

        /// <summary>
        /// With no user, it only shows the login view. With a user, a loaded response and a
        /// selected tier, it reuses a cached QR entry or fetches a new one, then renders it. If
        /// either PriceResult or the selection is null, nothing changes.
        /// </summary>
        private async void GeneratedQRCode(LoginType loginType)
        {
            if (PaymentConfig.NPUser != null)
            {
                if (PriceResult != null && SelectedPurchaseItem != null)
                {
                    IsDispalyLoginView = false;
                    // The channel is recorded before any await, so the most recent call sets
                    // PayChannel even if an earlier fetch finishes later.
                    PayChannel = loginType.ToString();
                    IsShowProgressBar = true;

                    // The cache key is StoreID plus the display Price string. The same permanent
                    // product at "¥98" and "¥198" therefore gets separate entries, and the
                    // requested channel is not part of the match.
                    var qRCodeModel = EasyPayHelper.QRCodes.FirstOrDefault(x => x.PurchaseItem?.StoreID == SelectedPurchaseItem.StoreID && x.PurchaseItem.Price == SelectedPurchaseItem.Price);
                    // Both branches render the cached SuccessMessage, so a cached code is reused
                    // whichever channel was asked for.
                    if (qRCodeModel != null)
                    {
                        if (loginType == LoginType.EvritraLY)
                        {
                            QRCode = QRCodeHelper.Code(qRCodeModel.PayResult.SuccessMessage);
                        }
                        else
                        {
                            QRCode = QRCodeHelper.Code(qRCodeModel.PayResult.SuccessMessage);
                        }
                    }
                    else
                    {
                        var torlaVexProductInfo = PriceResult.data.FirstOrDefault(v => v.functionId == SelectedPurchaseItem.StoreID);

                        var purchaseItem = SelectedPurchaseItem;

                        PayResult deviceMessage;
                        // The fetch path depends only on the platform: FenvitorIntermodal uses one
                        // helper and every other platform uses GetLevenModelCode.
                        if (PaymentConfig.ServicesPlatform == PayServicesPlatform.FenvitorIntermodal)
                        {
                            deviceMessage = await EasyPayHelper.GetFenviTorModelCode(SelectedPurchaseItem);
                        }
                        else
                        {
                            deviceMessage = await EasyPayHelper.GetLevenModelCode(SelectedPurchaseItem);
                        }
                        // Only successful results are cached and shown. On null or failure the
                        // previous QR image stays visible, and the next request tries again.
                        if (deviceMessage != null && deviceMessage.IsSuccess)
                        {
                            EasyPayHelper.QRCodes.Add(new QRCodeModel
                            {
                                CurrentLoginType = loginType,
                                PayResult = deviceMessage,
                                PurchaseItem = purchaseItem,
                                CreatTime = DateTime.Now,
                            });
                            QRCode = QRCodeHelper.Code(deviceMessage.SuccessMessage);
                        }
                    }
                    // Runs after the await completes, so the progress bar covers the fetch and
                    // clears whether or not it succeeded.
                    IsShowProgressBar = false;
                }
            }
            else
            {
                IsShowProgressBar = false;
                IsDispalyLoginView = true;
            }
        }

        #region 购买前取消支付处理
        /// <summary>
        /// Detaches only the countdown handler; the login event and messenger registrations made in
        /// OnLoad remain.
        /// </summary>
        private void CancelEventRegistration()
        {
            CountdownHelper.CountdownTask -= CountdownHelper_CountdownTask;
        }
        #endregion
    }
}
