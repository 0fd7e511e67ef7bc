using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.Coupons;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.EasyPay.LySDK;
using ScreenRecorderPlus.EasyPay.ViewModels.TorlaVex;
using RestSharp;
using ScreenRecorderPlus.EasyPay.Controls;
using ScreenRecorderPlus.EasyPay.Views;
using Application = System.Windows.Application;
using DataFormat = RestSharp.DataFormat;
using MessageBox = System.Windows.MessageBox;
using Timer = System.Timers.Timer;

namespace ScreenRecorderPlus.EasyPay.Views.ViewModels.TorlaVex
{
    /// <summary>
    /// Holds all bindable state for the VIP purchase window and is constructed with that window. It
    /// closes the window once a purchase is detected, the user is already VIP, or a countdown runs
    /// out. Most decisions read static EasyPayHelper, PaymentConfig and CouponsConfig members at
    /// call time, so the same getter or method can give different results from one call to the
    /// next.
    /// </summary>
    public class TorlaVexVIPWindowViewModel : ViewModelBase
    {
        private bool isDisCountBPlane = false;

        public bool IsDisCountBPlane
        {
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
        private string userDisCountsTrip = null;
        /// <summary>
        /// Computed on every read, so a value passed to the setter is replaced by the next get.
        /// With ActiveOpen the prefix is the discount-enjoyed label. Otherwise the used-coupon
        /// label is the default; it switches to the unused-coupon label only when the user role is
        /// "b", TimeRemaining is positive, the coupon has not been received and the platform is one
        /// of the eight listed.
        /// </summary>
        public string UserDisCountsTrip
        {
            get
            {
                if (EasyPayHelper.ActiveModel.ActiveOpen)
                {
                    userDisCountsTrip = "已享受优惠：  ";
                }
                else { 
                    userDisCountsTrip = "已使用优惠券：";
                    // The unbraced if governs only the nested if below, so the role check and the
                    // time and coupon check must both pass before the platform list is consulted.
                    if("b".Equals(EasyPayHelper.UsetRole))
                    if (PaymentConfig.TimeRemaining > TimeSpan.Zero && !CouponsConfig.IsReceiveDisCounts())
                    {
                        if (PaymentConfig.ServicesPlatform == PayServicesPlatform.SEM
                            || PaymentConfig.ServicesPlatform == PayServicesPlatform.Huawei
                            || PaymentConfig.ServicesPlatform == PayServicesPlatform.QH360SEM
                            || PaymentConfig.ServicesPlatform == PayServicesPlatform.Put
                            || PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal
                            || PaymentConfig.ServicesPlatform == PayServicesPlatform.TJ
                            || PaymentConfig.ServicesPlatform == PayServicesPlatform.OB
                            || PaymentConfig.ServicesPlatform == PayServicesPlatform.ALD)

                        {
                            userDisCountsTrip = "未使用优惠券：";
                        }
                    }
                }
                return userDisCountsTrip;
            }
            set
            {
                userDisCountsTrip = value;
                RaisePropertyChanged("UserDisCountsTrip");
            }
        }

        /// <summary>
        /// Bound in the constructor to PickupCoupons.
        /// </summary>
        public RelayCommand CouponsPickupCmd { get; set; }

        private string activeTitle = "年中特惠";

        /// <summary>
        /// While ActiveOpen is set, the title is picked from RandomUserRole ("b", "c" or anything
        /// else) and written into the field on every read. When it is not set, the getter returns
        /// whatever the field last held: its initial text, the last role-based title, or a value
        /// set through the setter, as OnTick does.
        /// </summary>
        public string ActiveTitle
        {
            get
            {
                if (EasyPayHelper.ActiveModel.ActiveOpen)
                {
                    if ("b".Equals(EasyPayHelper.RandomUserRole))
                    {
                        activeTitle = "6.18全场优惠购";
                    }
                    else if ("c".Equals(EasyPayHelper.RandomUserRole))
                    {
                        activeTitle = "买一送一 , 双倍惊喜！";
                    }
                    else
                    {
                        activeTitle = "双十一半价购";
                    }
                }
              
                return activeTitle;
            }
            set
            {
                activeTitle = value;
                RaisePropertyChanged("ActiveTitle");
            }
        }
        /// <summary>
        /// Copied once at construction. TimeOnTick and DoLoaded read EasyPayHelper.Double12EndTime
        /// directly, so they see later changes that this property does not.
        /// </summary>
        private DateTime double12EndTime = EasyPayHelper.Double12EndTime;
        /// <summary>
        /// CheckPromotionStatus and GenerateQR compute TimeRemaining from this copy through
        /// SetLevenoUniConfigTimeSpan.
        /// </summary>
        public DateTime Double12EndTime
        {
            get
            {
                return double12EndTime;
            }
            set
            {
                double12EndTime = value;
                RaisePropertyChanged(() => Double12EndTime);
            }
        }
        /// <summary>
        /// Stops the purchase-state polling loop started in Loaded; tokenSource stays null until
        /// that loop is created, hence the null-conditional call. The loop reads the token at the
        /// top of each pass, so a check already in progress still finishes, and the loop exits
        /// after its current two-second delay.
        /// </summary>
        public void CancelTask()
        {
            tokenSource?.Cancel();
        }
        /// <summary>
        /// Created once, together with token and CheckBuyStateTask, the first time Loaded runs for
        /// a logged-in user. CheckBuyStateTask is never reset to null, so later calls to Loaded
        /// (from DoLogin, LenvoLoginAction, OnTick and OnTick1) do not start a second loop, even
        /// after CancelTask.
        /// </summary>
        private CancellationTokenSource tokenSource { get; set; }
        private CancellationToken token { get; set; }
        private Task CheckBuyStateTask { get; set; }

        /// <summary>
        /// Placeholder QR image built once when the view model is created. It is shown until a
        /// payment check replaces PayQRImage with a product's cached payment code.
        /// </summary>
        private ImageSource payQRImage = Utils.BitmapToBitmapImage(Utils.Code("https://www.camoryapps.com/cn/", 5, 10));
        public ImageSource PayQRImage
        {
            get
            {
                return payQRImage;
            }
            set
            {
                payQRImage = value;
                RaisePropertyChanged(() => PayQRImage);
            }
        }


        /// <summary>
        /// Banner text written by DoLoaded once per product, so the last item's value stays.
        /// DoubleActiveChangePrice also writes it for discounted tiers.
        /// </summary>
        private string _priceBeforeDiscount;
        public string PriceBeforeDiscount
        {
            get
            {
                return _priceBeforeDiscount;
            }
            set
            {
                _priceBeforeDiscount = value;
                RaisePropertyChanged(() => PriceBeforeDiscount);
            }
        }
        /// <summary>
        /// Set only by DoLoaded, on the LenovoIntermodal platform while the end-time countdown is
        /// still positive; otherwise it keeps its previous value, which is null at start.
        /// </summary>
        private string _activeUserContent;
        public string ActiveUserContent
        {
            get
            {
                return _activeUserContent;
            }
            set
            {
                _activeUserContent = value;
                RaisePropertyChanged(() => ActiveUserContent);
            }
        }
        /// <summary>
        /// Set by DoLoaded on LenovoIntermodal: the no-stacking note while the countdown is
        /// positive, or an empty string when computing the countdown throws.
        /// </summary>
        private string _instructionsContent;
        public string InstructionsContent
        {
            get
            {
                return _instructionsContent;
            }
            set
            {
                _instructionsContent = value;
                RaisePropertyChanged(() => InstructionsContent);
            }
        }

        /// <summary>
        /// Day, Hour, Min, Sec and Misec hold the countdown parts as strings. TimeOnTick pads Day
        /// to width 2 with spaces and the rest with zeros, so 1 day 3 h 5 min 7 s 42 ms shows as "
        /// 1", "03", "05", "07", "042". CheckPromotionStatus writes the first values unpadded, for
        /// example "3" and "42", until the first tick.
        /// </summary>
        private string day;

        public string Day
        {
            get
            {
                return day;
            }
            set
            {
                day = value;
                RaisePropertyChanged(() => Day);
            }
        }

        private string hour;

        public string Hour
        {
            get
            {
                return hour;
            }
            set
            {
                hour = value;
                RaisePropertyChanged(() => Hour);
            }
        }
        private string min;

        public string Min
        {
            get
            {
                return min;
            }
            set
            {
                min = value;
                RaisePropertyChanged(() => Min);
            }
        }

        private string sec;

        public string Sec
        {
            get
            {
                return sec;
            }
            set
            {
                sec = value;
                RaisePropertyChanged(() => Sec);
            }
        }
        private string misec;

        public string Misec
        {
            get
            {
                return misec;
            }
            set
            {
                misec = value;
                RaisePropertyChanged(() => Misec);
            }
        }
        /// <summary>
        /// Shared by two countdowns: CheckPromotionStatus attaches TimeOnTick and DoubleActiveOuer
        /// attaches OnTick, each only when the field is null, so this field holds at most one 100
        /// ms timer at a time. OnTick sets it back to null on expiry so DoubleActiveOuer can create
        /// a fresh one; TimeOnTick stops its timer but leaves the reference.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer dispatcherTimer { get; set; }
        /// <summary>
        /// One-minute timer created by DoubleActiveOuer after the one-day window has run out. Its
        /// handler OnTick1 stops it.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer dispatcherTimer1 { get; set; }
        /// <summary>
        /// Shown while products load and while a payment QR request runs. Several background tasks
        /// set it, so whichever finishes last decides the final state. Each payment task collapses
        /// it in its finally block as well as on success.
        /// </summary>
        private Visibility loadingVisibility = Visibility.Collapsed;
        public Visibility LoadingVisibility
        {
            get
            {
                return loadingVisibility;
            }
            set
            {
                loadingVisibility = value;
                RaisePropertyChanged(() => LoadingVisibility);
            }
        }
        /// <summary>
        /// Also read by GenerateQR: when this is visible and the selected tier's IsPermanentVip
        /// flag is visible, UsedPromotionVisibility is turned on.
        /// </summary>
        private Visibility promotionVisibility = Visibility.Collapsed;
        public Visibility PromotionVisibility
        {
            get
            {
                return promotionVisibility;
            }
            set
            {
                promotionVisibility = value;
                RaisePropertyChanged(() => PromotionVisibility);
            }
        }
        private Visibility noPromotionVisibility = Visibility.Collapsed;
        public Visibility NoPromotionVisibility
        {
            get
            {
                return noPromotionVisibility;
            }
            set
            {
                noPromotionVisibility = value;
                RaisePropertyChanged(() => NoPromotionVisibility);
            }
        }
        private Visibility doublePromotionVisibility = Visibility.Collapsed;
        public Visibility DoublePromotionVisibility
        {
            get
            {
                return doublePromotionVisibility;
            }
            set
            {
                doublePromotionVisibility = value;
                RaisePropertyChanged(() => DoublePromotionVisibility);
            }
        }
        public Visibility notLoggedOnMaskVisibility = Visibility.Collapsed;
        public Visibility NotLoggedOnMaskVisibility
        {
            get
            {
                return notLoggedOnMaskVisibility;
            }
            set
            {
                notLoggedOnMaskVisibility = value;
                RaisePropertyChanged(() => NotLoggedOnMaskVisibility);
            }
        }
        /// <summary>
        /// Recomputed by GenerateQR on every selection from the tier, platform, user role and
        /// remaining time; the last assignment there wins.
        /// </summary>
        private Visibility usedPromotionVisibility = Visibility.Collapsed;
        public Visibility UsedPromotionVisibility
        {
            get
            {
                return usedPromotionVisibility;
            }
            set
            {
                usedPromotionVisibility = value;
                RaisePropertyChanged(() => UsedPromotionVisibility);
            }
        }

        private Visibility countDownVisibility = Visibility.Collapsed;
        public Visibility CountDownVisibility
        {
            get
            {
                return countDownVisibility;
            }
            set
            {
                countDownVisibility = value;
                RaisePropertyChanged(() => CountDownVisibility);
            }
        }

        /// <summary>
        /// The getter ignores the stored field and returns one of two four-number strings chosen by
        /// IsLenveoMode, so the setter's value is overwritten on the next read. IsLenveoMode's
        /// setter raises no change notification for this property.
        /// </summary>
        private string payLenveoMarge = null;
        public string PayLenveoMarge
        {
            get
            {
                if (IsLenveoMode == true)
                {
                    payLenveoMarge = "90,0,0,9";
                }
                else
                {
                    payLenveoMarge = "102,0,0,9";

                }
                return payLenveoMarge;
            }
            set
            {
                payLenveoMarge = value;
                RaisePropertyChanged(() => PayLenveoMarge);
            }
        }

        /// <summary>
        /// Fixed at construction from the configured platform; later platform changes show up only
        /// if the setter is used.
        /// </summary>
        private bool isLenveoMode = (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal);

        public bool IsLenveoMode
        {
            get
            {
                return isLenveoMode;
            }
            set
            {
                isLenveoMode = value;
                RaisePropertyChanged(() => IsLenveoMode);
            }
        }
        /// <summary>
        /// Raw product price as text, set by GenerateQR and SetLevenModPaymentPrice. AliPayCheck
        /// and WechatPayCheck send it unchanged as the amount. LevePayCheck parses it with
        /// Double.Parse, so a null or non-numeric value makes that request throw into its catch.
        /// </summary>
        private string paymentAmount;

        public string PaymentAmount
        {
            get
            {
                return paymentAmount;
            }
            set
            {
                paymentAmount = value;
                RaisePropertyChanged(() => PaymentAmount);
            }
        }
        /// <summary>
        /// Display-only price. By default it is the selected item's Price label (for example "￥299"
        /// after DoubleActiveChangePrice), and GenerateQR replaces it for some tiers and platforms.
        /// It is not sent in any payment request.
        /// </summary>
        private string originalPrice;

        public string OriginalPrice
        {
            get
            {
                return originalPrice;
            }
            set
            {
                originalPrice = value;
                RaisePropertyChanged(() => OriginalPrice);
            }
        }

        /// <summary>
        /// Filled on the UI thread by DoLoaded and replaced wholesale by DoubleActiveChangePrice.
        /// Both pick items by index 0 to 2, so they expect at least three products and rely on the
        /// sort each one applies.
        /// </summary>
        public ObservableCollection<TorlaVexVipProductItemViewModel> VipProducts { get; set; }

        /// <summary>
        /// Public field behind SelectedProduct; GenerateQR reads both the field and the property,
        /// which hold the same item. Setting the property only raises the change. The QR code is
        /// regenerated only when PaymentItemChanged or a channel command runs GenerateQR.
        /// </summary>
        public TorlaVexVipProductItemViewModel selectedProduct;

        public TorlaVexVipProductItemViewModel SelectedProduct
        {
            get
            {
                return selectedProduct;
            }
            set
            {
                selectedProduct = value;
                RaisePropertyChanged(() => SelectedProduct);
            }
        }

        /// <summary>
        /// LoadedCommand runs Loaded, PaymentItemChanged runs GenerateQR and DoLoginCommand runs
        /// DoLogin. WeChatChecked and ALiChecked also set the channel before calling GenerateQR.
        /// </summary>
        public RelayCommand LoadedCommand { get; private set; }
        public RelayCommand WeChatChecked { get; private set; }
        public RelayCommand ALiChecked { get; private set; }
        public RelayCommand PaymentItemChanged { get; private set; }
        public RelayCommand DoLoginCommand { get; private set; }


        /// <summary>
        /// The window this view model drives. It is closed on purchase or VIP detection and on
        /// countdown expiry. It also supplies the dispatcher for the countdown timers, acts as
        /// owner for error dialogs, and is passed to the personal-center window.
        /// </summary>
        public Window ThisWindow { get; set; }

        /// <summary>
        /// Amount added to the real price to show a pre-discount figure for tiers with buyCount 12
        /// or 13. For example, a price of 99 is shown as 299 in DoubleActiveChangePrice and as
        /// OriginalPrice "299" in GenerateQR.
        /// </summary>
        private int PREFERENTIALPRICE = 200;
        /// <summary>
        /// Used in place of PREFERENTIALPRICE for user role "b". On the Huawei platform value a
        /// price of 99 is shown as 129, and the banner names 30 as the reduction.
        /// </summary>
        private int Preferential_SEM = 30;

        /// <summary>
        /// Wires the commands, then takes one of two paths. When IsFirstEnterVIP is false it
        /// announces the window under the "FirstEnterVIP" message token; otherwise it seeds
        /// TimeRemaining from the age of the config file. It then registers two messenger handlers
        /// with this instance as recipient and sets PollingTimes to 3; the polling loop and
        /// PollingCloseVIPWindow raise it to 10 when they detect VIP.
        /// </summary>
        public TorlaVexVIPWindowViewModel(Window thisWindow)
        {
            ThisWindow = thisWindow;
            VipProducts = new ObservableCollection<TorlaVexVipProductItemViewModel>();
            LoadedCommand = new RelayCommand(Loaded);
            WeChatChecked = new RelayCommand(() =>
            {
                // The channel choice is stored both in PaymentConfig.SelectedPayment and in
                // IsWeChatPay; GenerateQR branches on IsWeChatPay only.
                PaymentConfig.SelectedPayment = "wechat";
                IsWeChatPay = true;
                GenerateQR();
            });
            ALiChecked = new RelayCommand(() =>
            {
                PaymentConfig.SelectedPayment = "alipay";
                IsWeChatPay = false;
                GenerateQR();
            });
            PaymentItemChanged = new RelayCommand(GenerateQR);
            DoLoginCommand = new RelayCommand(DoLogin);
            CouponsPickupCmd = new RelayCommand(PickupCoupons);
          
            if (EasyPayHelper.IsFirstEnterVIP == false)
            {
                Messenger.Default.Send(ThisWindow, "FirstEnterVIP");
            }
            else
            {
                // One-day window counted from the config file's creation time. A file created 6
                // hours ago gives 18 h left; one created 30 hours ago gives −6 h.
                PaymentConfig.TimeRemaining = TimeSpan.FromDays(1) -
                                              (DateTime.Now - File.GetCreationTime(PaymentConfig.newConfigPath));
            }
            // Both handlers stay registered for the lifetime of this instance; nothing in this
            // class unregisters them.
            Messenger.Default.Register<string>(this, "LenvoLogin", LenvoLoginAction);
            Messenger.Default.Register<string>(this, "PollingCloseVIPWindow", PollingCloseVIPWindow);

            EasyPayHelper.PollingTimes = 3;

        }

        /// <summary>
        /// Selected channel, true (WeChat) by default. WeChatChecked and ALiChecked set it, and
        /// GenerateQR and PickupCoupons read it on every platform except LenovoIntermodal.
        /// </summary>
        public bool IsWeChatPay = true;

        /// <summary>
        /// Messenger handler; its string argument is ignored. When called off the UI thread, the
        /// VIP check and close are posted to the dispatcher, and the try then only covers the
        /// posting, not the work inside the lambda.
        /// </summary>
        private void PollingCloseVIPWindow(string polling)
        {
            try
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    if (EasyPayHelper.IsVip)
                    {
                        // Setting PollingTimes to 10 and cancelling the loop before closing
                        // matches the polling loop's own success path.
                        EasyPayHelper.PollingTimes = 10;
                        CancelTask();
                        ThisWindow.Close();
                    }
                });
            }
            catch (Exception er)
            {
            }
        }

        /// <summary>
        /// Opens the personal-center window for this window, then reruns Loaded once that call
        /// returns. This makes a login made there take effect, since the login mask, the products
        /// and the polling loop depend on PaymentConfig.NPUser.
        /// </summary>
        private void DoLogin()
        {
            EasyPayHelper.ShowPersonalCenterWindow(true, ThisWindow);
            Loaded();
        }

        /// <summary>
        /// Entry point on window load and after logins. DispatcherHelper.Initialize runs first so
        /// that every later CheckBeginInvokeOnUI call can marshal back. CheckPromotionStatus runs
        /// before the products load, so an existing VIP sees the info dialog straight away.
        /// Products then load on a worker task, and a purchase-state loop is started once for a
        /// logged-in user.
        /// </summary>
        private void Loaded()
        {
            try
            {
                // MVVM Light's DispatcherHelper captures the current thread's dispatcher here.
                // Calling it from the UI thread is what lets the worker tasks below post back
                // through CheckBeginInvokeOnUI.
                DispatcherHelper.Initialize();

                // Tracking hooks; each delegate may be null, in which case nothing is sent.
                EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-VIP页面");
                EasyPayHelper.SendBDSemDelegate?.Invoke(BDConvertType.VIPVisit, "");
                EasyPayHelper.SendCustomDataDelegate?.Invoke("录屏-进入VIP", "VIP访问");
                CheckPromotionStatus();
                LoadingVisibility = Visibility.Visible;
                // DoLoaded runs on a thread-pool thread and posts every collection change back;
                // LoadingVisibility is collapsed in its finally block.
                var task = new Task(DoLoaded);
                task.Start();
                //判读如果NPuser不为空
                if (PaymentConfig.NPUser != null)
                {
                    if (CheckBuyStateTask == null)
                    {
                        tokenSource = new CancellationTokenSource();
                        token = tokenSource.Token;
                        EasyPayHelper.CannotSendPurchase = false;
                        // Task's constructor takes an Action, so this async lambda runs as async
                        // void. CheckBuyStateTask completes at the first await while the loop
                        // carries on, and the loop ends only through the token check.
                        CheckBuyStateTask = new Task(async () =>
                        {
                            while (true)
                            {
                                // Checked once per pass, before the purchase check and after the
                                // delay, so cancellation never interrupts a check in progress.
                                if (token.IsCancellationRequested)
                                    break;

                                if (PaymentConfig.NPUser != null)
                                {
                                    if (SelectedProduct != null)
                                    {
                                        //启动循环检查购买状态
                                        var dqshijian = PaymentConfig.NPUser.timeExpire;
                                        if (PaymentConfig.IsLenovoLYMode)
                                        {
                                            EasyPayHelper.CheckLenvoTorlaVexBuyState(SelectedProduct, true);
                                        }
                                        else
                                        {
                                            EasyPayHelper.CheckTorlaVexBuyState(SelectedProduct, true);
                                        }

                                        var endshijian = PaymentConfig.NPUser.timeExpire;

                                        // String.CompareTo is a culture-aware text comparison, so
                                        // it matches time order only when both values share one
                                        // fixed-width layout. A null or empty new expiry is
                                        // rejected before the comparison.
                                        if (EasyPayHelper.IsVip && !string.IsNullOrEmpty(endshijian) &&
                                            endshijian.CompareTo(dqshijian) > 0)
                                        {
                                            // Closing has to happen on the UI thread; cancelling
                                            // first makes the loop exit on its next pass.
                                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                            {
                                                EasyPayHelper.PollingTimes = 10;
                                                CancelTask();
                                                ThisWindow.Close();
                                            });
                                        }
                                    }
                                }

                                // About one check every two seconds, plus however long the
                                // purchase check takes.
                                await Task.Delay(2000);
                            }
                        });
                        CheckBuyStateTask.Start();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs off the UI thread. Every collection change is posted through CheckBeginInvokeOnUI,
        /// and posted work runs in order, so the Clear runs before the Adds and the finally block
        /// runs after them.
        /// </summary>
        private void DoLoaded()
        {
            try
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    VipProducts.Clear();
                });

                // Server product list, reordered by the online A/B prices when
                // EasyPayHelper.AbPriceDic is set and by local prices otherwise.
                var torlaVexProductResponse = Utils.GetTorlaVexProductInfos();
                //线上AB配置选择排序类型
                if (EasyPayHelper.AbPriceDic != null)
                {
                    torlaVexProductResponse = Utils.SortOnlinePrice(torlaVexProductResponse);
                }
                else
                {
                    torlaVexProductResponse = Utils.SortLocationPrice(torlaVexProductResponse);
                }
                // A null response or missing data skips building the list. The finally block still
                // hides the loader, but with no items it selects no new tier.
                if (torlaVexProductResponse != null && torlaVexProductResponse.data != null)
                {

                    // The final order is ascending buyCount on every platform except one case:
                    // LenovoIntermodal with no time left keeps the order from the sort above. If
                    // computing the time throws, the ascending order is used anyway. The call also
                    // updates the shared TimeRemaining.
                    if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal)
                    {
                        try
                        {
                            PaymentConfig.TimeRemaining = EasyPayHelper.SetLevenoUniConfigTimeSpan(EasyPayHelper.Double12EndTime);
                            if (PaymentConfig.TimeRemaining > TimeSpan.Zero)
                            {
                                torlaVexProductResponse.data = torlaVexProductResponse.data.OrderBy(d => d.buyCount).ToList();
                            }
                        }
                        catch (Exception e)
                        {
                            torlaVexProductResponse.data = torlaVexProductResponse.data.OrderBy(d => d.buyCount).ToList();
                        }

                    }
                    else
                    {
                        torlaVexProductResponse.data = torlaVexProductResponse.data.OrderBy(d => d.buyCount).ToList();
                    }

                    // Builds one item per product with a "￥"-prefixed label; for example, price 99
                    // gives "￥99". PriceBeforeDiscount is rewritten on every pass, so on
                    // LenovoIntermodal its value follows the last item's time check, and
                    // TimeRemaining is recomputed for each item.
                    foreach (var itemdata in torlaVexProductResponse.data)
                    {
                        var itemViewModel = new TorlaVexVipProductItemViewModel
                        {
                            ThisProduct = itemdata
                        };
                        itemViewModel.Price = "￥" + itemViewModel.ThisProduct.price.ToString();
                        PriceBeforeDiscount = "周年大促，立减￥200";
                        if(PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal)
                        {
                            try
                            {
                              PaymentConfig.TimeRemaining = EasyPayHelper.SetLevenoUniConfigTimeSpan(EasyPayHelper.Double12EndTime);
                                //替换显示的品牌活动title
                                if (PaymentConfig.TimeRemaining > TimeSpan.Zero)
                                {
                                    ActiveUserContent = "双十二会员半价";
                                    InstructionsContent= "不可与其他优惠券叠加使用";
                                    PriceBeforeDiscount = "双十二会员全场半价活动";
                                }
                            }
                            catch (Exception e)
                            {
                               PriceBeforeDiscount = "周年大促，立减￥200";
                                InstructionsContent = "";
                            }
                            
                        }
                        
                        // Posted to the UI thread because VipProducts is bound. itemViewModel is a
                        // fresh local in each iteration, so each posted lambda adds its own item.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            VipProducts.Add(itemViewModel);
                        });
                    }
                }
            }
            catch (Exception)
            {
                // Errors from fetching or building items are dropped here: the posted lambda does
                // nothing, and the finally block still runs.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                });
            }
            finally
            {
                // Runs after the posted Adds. Index 2 is the default tier, so at least three items
                // are expected. With buyCount 1, 3, 12, 13 in ascending order, that is the 12
                // tier, whose IsPermanentVip flag is made visible. During the LenovoIntermodal
                // countdown, the first two items also hide their IsTemporaryVip flag.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    LoadingVisibility = Visibility.Collapsed;

                    if (VipProducts.Count > 0)
                    {
                        SelectedProduct = VipProducts[2];
                        VipProducts[2].IsPermanentVip = Visibility.Visible;
                        if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal)
                        {
                            try
                            {
                                PaymentConfig.TimeRemaining = EasyPayHelper.SetLevenoUniConfigTimeSpan(EasyPayHelper.Double12EndTime);
                                if (PaymentConfig.TimeRemaining > TimeSpan.Zero)
                                {
                                    VipProducts[0]. IsTemporaryVip = Visibility.Collapsed;
                                    VipProducts[1]. IsTemporaryVip = Visibility.Collapsed;
                                }
                              
                            }
                            catch (Exception e)
                            {
                                
                            }
                        }
                    }
                    // IsLenovoLYMode skips the QR request here; in that mode the polling loop
                    // still uses CheckLenvoTorlaVexBuyState.
                    if (!PaymentConfig.IsLenovoLYMode)
                    {
                        GenerateQR();
                    }
                });
            }
        }

        #region 限时活动

        /// <summary>
        /// For a user who is already VIP, shows a modal VipInfoTip with the expiry as yyyy.MM.dd,
        /// then stops polling and closes the window. Otherwise the banners change only when the
        /// config file exists. On LenovoIntermodal with the end time still ahead, role "a" gets the
        /// double promotion banner and other roles the plain one, and a 100 ms countdown driven by
        /// TimeOnTick starts once.
        /// </summary>
        private void CheckPromotionStatus()
        {
            if (EasyPayHelper.IsVip)
            {
                VipInfoTip vipInfoTip = null;

                if (PaymentConfig.IsTorlavexService)
                {
                    vipInfoTip = new VipInfoTip(Convert.ToDateTime(PaymentConfig.NPUser?.timeExpire).ToString("yyyy.MM.dd"));
                }

                vipInfoTip.Owner = Application.Current.MainWindow;
                // ShowDialog blocks until the tip is closed, so the VIP window closes only
                // afterwards. PollingTimes 10 and CancelTask match the other VIP-detected paths.
                vipInfoTip.ShowDialog();
                EasyPayHelper.PollingTimes = 10;
                CancelTask();
                ThisWindow.Close();
                return;
            }

           
                // Without the config file none of the banner flags are touched, so they keep their
                // values, all collapsed at construction.
                if (File.Exists(PaymentConfig.newConfigPath))
                {
                    NoPromotionVisibility = Visibility.Visible;

               
                    if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal)
                    {
                        try
                        {
                        
                            PaymentConfig.TimeRemaining = EasyPayHelper.SetLevenoUniConfigTimeSpan(Double12EndTime);
                            if (PaymentConfig.TimeRemaining > TimeSpan.Zero)
                            {
                                if ("a".Equals(EasyPayHelper.Double12ActiveRole))
                                {
                                    NoPromotionVisibility = Visibility.Collapsed;
                                    PromotionVisibility = Visibility.Collapsed;
                                    CountDownVisibility = Visibility.Collapsed;
                                    DoublePromotionVisibility = Visibility.Visible;
                                }
                                else
                                {
                                    NoPromotionVisibility = Visibility.Visible;
                                    PromotionVisibility = Visibility.Collapsed;
                                    CountDownVisibility = Visibility.Collapsed;
                                }

                                ///双十二改为倒计时
                                if (dispatcherTimer == null)
                                {
                                    // 100 ms interval at Render priority on this window's
                                    // dispatcher. The first tick replaces the unpadded values set
                                    // just below with padded ones.
                                    dispatcherTimer = new System.Windows.Threading.DispatcherTimer(new TimeSpan(0, 0, 0, 0, 100), System.Windows.Threading.DispatcherPriority.Render, TimeOnTick, ThisWindow.Dispatcher);
                                    dispatcherTimer.Start();
                                    Day = PaymentConfig.TimeRemaining.Days.ToString();
                                    Hour = PaymentConfig.TimeRemaining.Hours.ToString();
                                    Min = PaymentConfig.TimeRemaining.Minutes.ToString();
                                    Sec = PaymentConfig.TimeRemaining.Seconds.ToString();
                                    Misec = PaymentConfig.TimeRemaining.Milliseconds.ToString();
                                }

                            }
                        }
                        catch (Exception e)
                        {
                           
                        }
                    }
                }
            
        }

        /// <summary>
        /// Fires every 100 ms. Role "a" counts down to the helper's end time; other roles use
        /// SetConfigTimeSpan. Once the span goes negative, the last values written can be negative
        /// (for example −50 ms shows Misec as "-50"). The timer is then stopped and detached, the
        /// window closed, and ChangeTimeSpan called.
        /// </summary>
        private void TimeOnTick(object sender, EventArgs e)
        {
            if ("a".Equals(EasyPayHelper.Double12ActiveRole))
            {
                PaymentConfig.TimeRemaining = EasyPayHelper.SetLevenoUniConfigTimeSpan(EasyPayHelper.Double12EndTime);
            }
            else
            {
                PaymentConfig.TimeRemaining = EasyPayHelper.SetConfigTimeSpan();
            }
            Day = PaymentConfig.TimeRemaining.Days.ToString().PadLeft(2);
            Hour = PaymentConfig.TimeRemaining.Hours.ToString().PadLeft(2, '0');
            Min = PaymentConfig.TimeRemaining.Minutes.ToString().PadLeft(2, '0');
            Sec = PaymentConfig.TimeRemaining.Seconds.ToString().PadLeft(2, '0');
            Misec = PaymentConfig.TimeRemaining.Milliseconds.ToString().PadLeft(3, '0');

            if (PaymentConfig.TimeRemaining < TimeSpan.Zero)
            {
                dispatcherTimer.Stop();
                dispatcherTimer.Tick -= TimeOnTick;
                ThisWindow.Close();
                EasyPayHelper.ChangeTimeSpan();

            }
        }

        /// <summary>
        /// Handler for the DoubleActiveOuer countdown. While ActiveOpen, each slot holds the next
        /// larger unit: Hour gets days, Min hours, Sec minutes and Misec seconds, so 2 d 5 h 3 min
        /// 9 s reads "02" "05" "03" "09". Otherwise it counts down the one-day window from the
        /// config file's creation and shows hours to milliseconds.
        /// </summary>
        private void OnTick(object sender, EventArgs e)
        {
            if (EasyPayHelper.ActiveModel.ActiveOpen)
            {
                PaymentConfig.TimeRemaining = EasyPayHelper.SetConfigTimeSpan();
                Hour = PaymentConfig.TimeRemaining.Days.ToString().PadLeft(2, '0');
                Min = PaymentConfig.TimeRemaining.Hours.ToString().PadLeft(2, '0');
                Sec = PaymentConfig.TimeRemaining.Minutes.ToString().PadLeft(2, '0');
                Misec = PaymentConfig.TimeRemaining.Seconds.ToString().PadLeft(2, '0');
            }
            else
            {
                var time = File.GetCreationTime(PaymentConfig.newConfigPath);
                PaymentConfig.TimeRemaining = TimeSpan.FromDays(1) - (DateTime.Now - time);
                Hour = PaymentConfig.TimeRemaining.Hours.ToString().PadLeft(2, '0');
                Min = PaymentConfig.TimeRemaining.Minutes.ToString().PadLeft(2, '0');
                Sec = PaymentConfig.TimeRemaining.Seconds.ToString().PadLeft(2, '0');
                Misec = PaymentConfig.TimeRemaining.Milliseconds.ToString().PadLeft(3, '0');

            }

            // On expiry the promotion banners give way to the no-promotion one and the timer is
            // detached. With IsAgain, the timer reference is cleared so DoubleActiveOuer can start
            // a new countdown, and prices are rebuilt. Without IsAgain, the whole page reloads
            // through Loaded.
            if (PaymentConfig.TimeRemaining < TimeSpan.Zero)
            {
                PromotionVisibility = Visibility.Collapsed;
                UsedPromotionVisibility = Visibility.Collapsed;
                NoPromotionVisibility = Visibility.Visible;
                dispatcherTimer.Stop();
                dispatcherTimer.Tick -= OnTick;
                if (EasyPayHelper.ActiveModel.IsAgain)
                {
                    // Dispatcher.Invoke runs the block synchronously when called from that
                    // dispatcher's own thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        EasyPayHelper.ChangeTimeSpan();
                        dispatcherTimer = null;
                        DoubleActiveOuer();
                        ActiveTitle = "年中特惠";
                        RaisePropertyChanged("ActiveTitle");
                        // UserDisCountsTrip is computed in its getter, so raising the change makes
                        // bindings re-read it against the new time and ActiveOpen state.
                        RaisePropertyChanged("UserDisCountsTrip");
                    });
                }
                else
                {
                    Loaded();
                }
            }
        }

        /// <summary>
        /// Recomputes the one-day window from the config file. On the eight listed platforms, time
        /// left means promotion banners plus the 100 ms OnTick countdown; time up means the
        /// no-promotion banner plus the one-minute OnTick1 check. Role "b" then gets promotion or
        /// no-promotion by remaining time, while every other role ends with PromotionVisibility
        /// visible. Prices are rebuilt last on every platform, and any exception is caught and
        /// dropped.
        /// </summary>
        public void DoubleActiveOuer()
        {
            try
            {
                // Runs on the application dispatcher because it creates timers and replaces the
                // bound product list; when called from the UI thread it runs inline.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var time = File.GetCreationTime(PaymentConfig.newConfigPath);
                    PaymentConfig.TimeRemaining = TimeSpan.FromDays(1) - (DateTime.Now - time);

                    if (PaymentConfig.ServicesPlatform == PayServicesPlatform.Huawei
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.SEM
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.QH360SEM
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.Put
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.TJ
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.OB
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.ALD)
                    {
                        if (PaymentConfig.TimeRemaining > TimeSpan.Zero)
                        {
                            NoPromotionVisibility = Visibility.Collapsed;
                            PromotionVisibility = Visibility.Visible;
                            CountDownVisibility = Visibility.Visible;
                            // The null check keeps this to one OnTick timer; OnTick clears the
                            // field on expiry so a later call can create a new one.
                            if (dispatcherTimer == null)
                            {
                                dispatcherTimer = new System.Windows.Threading.DispatcherTimer(new TimeSpan(0, 0, 0, 0, 100), System.Windows.Threading.DispatcherPriority.Render, OnTick, ThisWindow.Dispatcher);
                                dispatcherTimer.Start();
                            }

                            Hour = PaymentConfig.TimeRemaining.Hours.ToString().PadLeft(2, '0');
                            Min = PaymentConfig.TimeRemaining.Minutes.ToString().PadLeft(2, '0');
                            Sec = PaymentConfig.TimeRemaining.Seconds.ToString().PadLeft(2, '0');
                            Misec = PaymentConfig.TimeRemaining.Milliseconds.ToString().PadLeft(3, '0');
                        }
                        else
                        {
                            NoPromotionVisibility = Visibility.Visible;
                            if (dispatcherTimer1 == null)
                            {
                                // TimeSpan(0, 1, 0) is one minute.
                                dispatcherTimer1 = new System.Windows.Threading.DispatcherTimer(new TimeSpan(0, 1, 0), System.Windows.Threading.DispatcherPriority.Render, OnTick1, ThisWindow.Dispatcher);
                                dispatcherTimer1.Start();
                            }
                        }
                        if ("b".Equals(EasyPayHelper.UsetRole))
                        {
                            if (PaymentConfig.TimeRemaining > TimeSpan.Zero)
                            {
                                PromotionVisibility = Visibility.Visible;
                            }
                            else
                            {
                                NoPromotionVisibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            PromotionVisibility = Visibility.Visible;
                        }
                    }

                    DoubleActiveChangePrice();
                });
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Rebuilds the product list with promotion prices, ordered by descending buyCount (the
        /// reverse of DoLoaded). It then re-selects the tier the user had, by its buyCount, and
        /// requests a fresh QR code. Everything runs on the calling thread, including the product
        /// fetch. It expects SelectedProduct to be set and the list to hold at least three items.
        /// </summary>
        public void DoubleActiveChangePrice()
        {
            var torlaVexProductResponse = Utils.GetTorlaVexProductInfos();
            if (torlaVexProductResponse != null && torlaVexProductResponse.data != null)
            {
                var tempVipProducts = new ObservableCollection<TorlaVexVipProductItemViewModel>();
                torlaVexProductResponse.data = torlaVexProductResponse.data.OrderByDescending(d => d.buyCount).ToList();
                foreach (var itemdata in torlaVexProductResponse.data)
                {
                    var itemViewModel = new TorlaVexVipProductItemViewModel();
                    itemViewModel.ThisProduct = itemdata;
                    itemViewModel.Price = "￥" + itemViewModel.ThisProduct.price.ToString();

                    // Active sale for role "b": every tier's price is divided by DisCount. For
                    // example, price 100 with DisCount 0.5 shows "￥200", and the banner shows 5.
                    if (EasyPayHelper.ActiveModel.ActiveOpen && "b".Equals(EasyPayHelper.UsetRole))
                    {
                        double price = itemViewModel.ThisProduct.price / EasyPayHelper.ActiveModel.DisCount;

                        itemViewModel.Price = "￥" + price.ToString();
                        PriceBeforeDiscount = string.Format("    全场 {0} 折优惠    ", EasyPayHelper.ActiveModel.DisCount * 10);
                    }
                    else
                    {
                        // Only the 12 and 13 tiers get a reduction banner; other tiers keep the
                        // plain price label.
                        if (itemViewModel.ThisProduct.buyCount == 13 || itemViewModel.ThisProduct.buyCount == 12)
                        {
                            string prices = PREFERENTIALPRICE.ToString();
                            bool isUserD = false;
                            // The Huawei platform value applies the markup without checking
                            // TimeRemaining: price + 200, or price + 30 for role "b". Other
                            // platforms need time left and one of the eight listed platforms:
                            // price + 200, or twice the price for role "b". Outside these cases
                            // the label stays the plain price.
                            if (PaymentConfig.ServicesPlatform == PayServicesPlatform.Huawei)
                            {
                                double newpice = itemViewModel.ThisProduct.price + PREFERENTIALPRICE;
                                if (!string.IsNullOrEmpty(EasyPayHelper.UsetRole))
                                {
                                    if ("b".Equals(EasyPayHelper.UsetRole))
                                    {
                                        newpice = itemViewModel.ThisProduct.price + Preferential_SEM ;
                                        prices = Preferential_SEM.ToString();
                                        isUserD = true;
                                    }
                                }
                                itemViewModel.Price = "￥" + newpice.ToString();
                            }
                            else
                            {
                                if (PaymentConfig.TimeRemaining > TimeSpan.Zero)
                                {
                                    if (PaymentConfig.ServicesPlatform == PayServicesPlatform.Huawei
                                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.SEM
                                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.QH360SEM
                                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.Put
                                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal
                                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.TJ
                                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.OB
                                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.ALD)
                                    {

                                        double newpice = itemViewModel.ThisProduct.price + PREFERENTIALPRICE;
                                        if (!string.IsNullOrEmpty(EasyPayHelper.UsetRole) && "b".Equals(EasyPayHelper.UsetRole))
                                        {
                                            newpice = itemViewModel.ThisProduct.price*2;//优惠券减免 翻倍
                                            prices = Preferential_SEM.ToString();
                                            isUserD = true;
                                        }
                                        itemViewModel.Price = "￥" + newpice.ToString();
                                    }
                                }
                            }
                            // The banner uses the shown price as the threshold and the markup as
                            // the reduction. For example, price 99 on SEM gives the label "￥299"
                            // and "满299元立减200元". Role "b" fixes the threshold at 80 and the
                            // reduction at 30.
                            string tempprice = itemViewModel.Price.Replace("￥", "");
                            if (isUserD)
                            {
                                tempprice = "80";   /////满80优惠
                            }
                            PriceBeforeDiscount = "满" + tempprice + "元立减" + prices + "元";


                        }
                    }
                    tempVipProducts.Add(itemViewModel);
                }
                VipProducts = tempVipProducts;
            }




            LoadingVisibility = Visibility.Collapsed;

            // Re-selects by the previous tier's buyCount. The indexes assume descending order
            // starting 13, 12, 3; for example, buyCount 13, 12, 3, 1 puts 13 at 0, 12 at 1 and 3
            // at 2. Any other buyCount keeps the old item from the replaced list.
            switch (SelectedProduct.ThisProduct.buyCount)
            {
                case 3:
                    SelectedProduct = VipProducts[2];
                    break;

                case 12:
                    SelectedProduct = VipProducts[1];
                    break;


                case 13:
                    SelectedProduct = VipProducts[0];
                    SelectedProduct.IsPermanentVip = Visibility.Visible;
                    break;
            }
            // Clearing both cached QR images forces GenerateQR to request new codes. Items built
            // above have none yet, so this matters when the old item was kept.
            SelectedProduct.WechatQRSource = null;
            SelectedProduct.AliQRSource = null;
            GenerateQR();
        }

        /// <summary>
        /// Every minute, recomputes the one-day window and reloads only after it has been over for
        /// more than two further days, that is, when the config file is more than three days old.
        /// Example: a file 73 hours old gives 24 − 73 = −49 h, and adding 48 h leaves −1 h, so
        /// Loaded runs and the timer is stopped and detached.
        /// </summary>
        private void OnTick1(object sender, EventArgs e)
        {
            var time = File.GetCreationTime(PaymentConfig.newConfigPath);
            PaymentConfig.TimeRemaining = TimeSpan.FromDays(1) - (DateTime.Now - time);

            if (PaymentConfig.TimeRemaining + TimeSpan.FromDays(2) < TimeSpan.Zero)
            {
                Loaded();
                dispatcherTimer1.Stop();
                dispatcherTimer1.Tick -= OnTick1;
            }
        }

        #endregion

        /// <summary>
        /// Central refresh after any selection or channel change. It decides
        /// UsedPromotionVisibility, sends a tracking event for the tier, and sets PaymentAmount and
        /// OriginalPrice. Only for a logged-in user does it then start the matching payment
        /// request. Without NPUser it shows the login mask and returns before any request and
        /// before the final role-"b" override. The visibility steps run in order, and later
        /// assignments overwrite earlier ones.
        /// </summary>
        private void GenerateQR()
        {
            if (SelectedProduct == null)
            {
                return;
            }

            // Starting value: visible when the selected tier's IsPermanentVip flag and the
            // promotion banner are both visible. Otherwise collapsed, except during the
            // LenovoIntermodal countdown for role "a".
            if (SelectedProduct.IsPermanentVip == Visibility.Visible && PromotionVisibility == Visibility.Visible)
            {
                UsedPromotionVisibility = Visibility.Visible;
            }
            else
            {
                UsedPromotionVisibility = Visibility.Collapsed;
                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal)
                { 
                    if ("a".Equals(EasyPayHelper.Double12ActiveRole))
                {
                    PaymentConfig.TimeRemaining = EasyPayHelper.SetLevenoUniConfigTimeSpan(Double12EndTime);
                    if (PaymentConfig.TimeRemaining > TimeSpan.Zero)
                    {
                        UsedPromotionVisibility = Visibility.Visible;
                    }

                }
                }
            }

            // Per-tier adjustments. buyCount 1 only sends its tracking event, and counts not
            // listed change nothing here.
            switch (SelectedProduct.ThisProduct.buyCount)
            {
                case 1:
                   EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-Vip页面-月");
                    break;

                // Quarter tier: cleared for roles other than "b", then shown during the
                // LenovoIntermodal countdown for role "a".
                case 3:
                    EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-Vip页面-季");
                    if (!("b".Equals(EasyPayHelper.UsetRole)))
                    {
                        UsedPromotionVisibility = Visibility.Collapsed;
                    }
                    if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal && "a".Equals(EasyPayHelper.Double12ActiveRole))
                    {
                        PaymentConfig.TimeRemaining = EasyPayHelper.SetLevenoUniConfigTimeSpan(Double12EndTime);
                        if (PaymentConfig.TimeRemaining > TimeSpan.Zero)
                        {
                            UsedPromotionVisibility = Visibility.Visible;
                        }

                    }
                    break;

                // Year tier: role "b" ends collapsed in every branch here, while other roles show
                // it while TimeRemaining is positive. Tencent then forces it off, and the
                // LenovoIntermodal role-"a" countdown forces it on, in that order.
                case 12:
                    EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-Vip页面-年");
                    if ("b".Equals(EasyPayHelper.UsetRole))
                    {
                        if (PaymentConfig.TimeRemaining > TimeSpan.Zero)
                        {
                            if (PaymentConfig.ServicesPlatform == PayServicesPlatform.SEM
                            || PaymentConfig.ServicesPlatform == PayServicesPlatform.Huawei
                            || PaymentConfig.ServicesPlatform == PayServicesPlatform.QH360SEM
                            || PaymentConfig.ServicesPlatform == PayServicesPlatform.Put
                            || PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal
                            || PaymentConfig.ServicesPlatform == PayServicesPlatform.TJ
                            || PaymentConfig.ServicesPlatform == PayServicesPlatform.OB
                            || PaymentConfig.ServicesPlatform == PayServicesPlatform.ALD)

                            {

                                UsedPromotionVisibility = Visibility.Collapsed;

                            }
                            else
                            {
                                UsedPromotionVisibility = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            UsedPromotionVisibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        if (PaymentConfig.TimeRemaining > TimeSpan.Zero)
                        {
                            UsedPromotionVisibility = Visibility.Visible;
                        }
                        else
                        {
                            UsedPromotionVisibility = Visibility.Collapsed;
                        }
                    }

                    if (PaymentConfig.ServicesPlatform == PayServicesPlatform.Tencent)
                    {
                        UsedPromotionVisibility = Visibility.Collapsed;
                    }
                    if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal && "a".Equals(EasyPayHelper.Double12ActiveRole))
                    {
                        PaymentConfig.TimeRemaining = EasyPayHelper.SetLevenoUniConfigTimeSpan(Double12EndTime);
                        if (PaymentConfig.TimeRemaining > TimeSpan.Zero)
                        {
                            UsedPromotionVisibility = Visibility.Visible;
                        }

                    }
                    break;

                // Permanent tier: shown on the twelve listed platforms; otherwise left as set
                // above.
                case 13:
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
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.Qihu360
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.Onlinedown)
                        {
                        UsedPromotionVisibility = Visibility.Visible;
                        }
                    EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-Vip页面-永久");
                    break;
            }
            // PaymentAmount is the raw price (99 gives "99"), and it is what the payment requests
            // send. OriginalPrice starts from the display label, which may already carry a markup
            // from DoubleActiveChangePrice.
            PaymentAmount = SelectedProduct.ThisProduct.price.ToString();
            OriginalPrice = SelectedProduct.Price;
            // Tier 13 shows price + 200 without a currency sign; for example, 99 gives "299". On
            // LenovoIntermodal, role "a" with time left gets a fixed label instead. The next block
            // fixes the labels for tiers 3 and 12 for role "a" on LenovoIntermodal without any
            // time check.
            if (selectedProduct.ThisProduct.buyCount == 13)
            {
                OriginalPrice = (SelectedProduct.ThisProduct.price + PREFERENTIALPRICE).ToString();
                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal)
                {
                    OriginalPrice = (SelectedProduct.ThisProduct.price + PREFERENTIALPRICE).ToString();
                    if ("a".Equals(EasyPayHelper.Double12ActiveRole))
                    {
                        if (PaymentConfig.TimeRemaining > TimeSpan.Zero)
                        {
                            OriginalPrice = "¥99";
                        }
                    }
                }
                
            }
            if ("a".Equals(EasyPayHelper.Double12ActiveRole))
            {
                if (selectedProduct.ThisProduct.buyCount == 3 && (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal))
                {
                    OriginalPrice = "¥45";
                }
                if (selectedProduct.ThisProduct.buyCount == 12 && (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal))
                {
                    OriginalPrice = "¥98";
                }
            }

            // AliPayCheck and WechatPayCheck read NPUser.realUserId, so a logged-out user only
            // sees the mask and no request is made.
            if (PaymentConfig.NPUser == null)
            {
                NotLoggedOnMaskVisibility = Visibility.Visible;
                return;
            }
            NotLoggedOnMaskVisibility = Visibility.Collapsed;

            // LenovoIntermodal always goes through LevePayCheck, whatever IsWeChatPay says.
            if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal)
            {
                LevePayCheck();
            }
            else
            {
                if (IsWeChatPay)
                {
                    WechatPayCheck();
                }
                else
                {
                    AliPayCheck();
                }
            }
            // Runs right after the request task is started, not after it finishes. It forces the
            // banner on for role "b" with an active sale on tier 13.
            if ("b".Equals(EasyPayHelper.UsetRole) && EasyPayHelper.ActiveModel.ActiveOpen && selectedProduct.ThisProduct.buyCount == 13)
            {
                UsedPromotionVisibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Shows the loader, then requests an Alipay payment code on a worker task for the selected
        /// tier, unless that item already has an Alipay QR image; in that case the cached image is
        /// shown and no request is sent. SelectedProduct is read when the task runs, not when it is
        /// queued. A new image is cached on the item, and its trade number is stored in
        /// PaymentConfig.OrderNumber and passed to EasyPayHelper.AddOrder.
        /// </summary>
        private void AliPayCheck()
        {
            LoadingVisibility = Visibility.Visible;
            var task = new Task(() =>
            {
                //没有生成过二维码
                if (SelectedProduct.AliQRSource == null)
                {
                    try
                    {
                        var getALiPayQRinfo = new GetALiPayQRInfo();
                        getALiPayQRinfo.app_id = PaymentConfig.ALIAPPID;
                        // A GUID without hyphens is exactly 32 hex digits, so Substring(0, 32)
                        // keeps all of it.
                        getALiPayQRinfo.noncestr = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
                        getALiPayQRinfo.vipType = SelectedProduct.ThisProduct.buyCount.ToString();
                        getALiPayQRinfo.userId = PaymentConfig.NPUser.realUserId;
                        getALiPayQRinfo.packageName = PaymentConfig.PACKAGE_NAME;
                        getALiPayQRinfo.total_amount = PaymentAmount;
                        var GetInstallDateTime = Utils.GetInstallDateTime();
                        var GetUpdateDateTime = Utils.GetUpdateDateTime();
                        // Install and update times joined by "-", each formatted as yyyy-MM-dd
                        // HH:mm:ss, giving a 39-character string.
                        var body = $"{GetInstallDateTime.ToString("yyyy-MM-dd HH:mm:ss")}" 
                                   + "-" 
                                   + $"{GetUpdateDateTime.ToString("yyyy-MM-dd HH:mm:ss")}";
                        getALiPayQRinfo.body = body;
                        getALiPayQRinfo.subject = $"{SelectedProduct.ThisProduct.subject}-{Utils.GetDescription(PaymentConfig.ServicesPlatform)}";
                        getALiPayQRinfo.timestamp = Utils.GetTimeStamp();
                        getALiPayQRinfo.head = new Head() { flavorName = "windows", packagename = PaymentConfig.PACKAGE_NAME, versioncode = PaymentConfig.Lantanex_AUTH_PackageVersionCode };
                        // GetSign is given only the nonce, timestamp and key; the other fields are
                        // not passed into the signature.
                        getALiPayQRinfo.sign = Utils.GetSign(getALiPayQRinfo.noncestr, getALiPayQRinfo.timestamp, PaymentConfig.KEY);
                        string json = JsonConvert.SerializeObject(getALiPayQRinfo);

                        var resporse = Utils.SendHttpRequest(PaymentConfig.ALIPAYQRURL, json);
                        // A failed call or a reply without data throws at the member access below
                        // and lands in the catch, which shows the network-error dialog. No image
                        // is cached in that case, so the next GenerateQR tries again.
                        var response = JsonConvert.DeserializeObject<ALiPayQRInfo>(resporse);

                        var qrcode = Utils.Code(response.data.qr_code, 5, 10);
                        SelectedProduct.AliQRSource = Utils.BitmapToBitmapImage(qrcode);
                        PaymentConfig.OrderNumber = response.data.out_trade_no;
                        EasyPayHelper.AddOrder(response.data.out_trade_no);
                    }
                    catch (Exception)
                    {
                        //网络错误,请重试
                            
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            MesgBox.ShowDialog("网络错误，请稍后再试", ThisWindow);
                        });
                    }
                    finally
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            LoadingVisibility = Visibility.Collapsed;
                        });
                    }
                }

                // Reached both after a new image is created and when one was already cached; it
                // shows the image and hides the loader.
                if (SelectedProduct.AliQRSource != null)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        LoadingVisibility = Visibility.Collapsed;
                        PayQRImage = SelectedProduct.AliQRSource;
                    });
                }
            });
            task.Start();
        }

        /// <summary>
        /// Same flow as AliPayCheck, but with the WeChat endpoint and cache slot. vipType is sent
        /// as a number, the amount as total_fee and the install and update times in attach, and the
        /// reply's code_url becomes the QR image.
        /// </summary>
        private void WechatPayCheck()
        {
            LoadingVisibility = Visibility.Visible;
            var task = new Task(() =>
            {
                //没有生成过二维码
                if (SelectedProduct.WechatQRSource == null)
                {
                    try
                    {
                        var getWechatPayQRinfo = new GetWechatPayQRInfo();

                        getWechatPayQRinfo.appid = PaymentConfig.WECHATPAYAPPID;
                        getWechatPayQRinfo.noncestr = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
                        getWechatPayQRinfo.vipType = SelectedProduct.ThisProduct.buyCount;
                        getWechatPayQRinfo.userId = PaymentConfig.NPUser.realUserId;
                        getWechatPayQRinfo.packageName = PaymentConfig.PACKAGE_NAME;
                        getWechatPayQRinfo.total_fee = PaymentAmount;

                        var GetInstallDateTime = Utils.GetInstallDateTime();
                        var GetUpdateDateTime = Utils.GetUpdateDateTime();
                        var body = $"{GetInstallDateTime.ToString("yyyy-MM-dd HH:mm:ss")}" +
                                   "-" +
                                   $"{GetUpdateDateTime.ToString("yyyy-MM-dd HH:mm:ss")}";
                        getWechatPayQRinfo.attach = body;
                        getWechatPayQRinfo.head = new Head() { flavorName = "windows", packagename = PaymentConfig.PACKAGE_NAME, versioncode = PaymentConfig.Lantanex_AUTH_PackageVersionCode };
                        getWechatPayQRinfo.subject = $"{SelectedProduct.ThisProduct.subject}-{Utils.GetDescription(PaymentConfig.ServicesPlatform)}";
                        getWechatPayQRinfo.body = $"{SelectedProduct.ThisProduct.subject}-{Utils.GetDescription(PaymentConfig.ServicesPlatform)}";
                        getWechatPayQRinfo.timestamp = Utils.GetTimeStamp();
                        // Null-conditional: when GetInternalIP returns null, the field is left
                        // null instead of throwing.
                        getWechatPayQRinfo.spbill_create_ip = Utils.GetInternalIP()?.ToString();
                        getWechatPayQRinfo.sign = Utils.GetSign(getWechatPayQRinfo.noncestr, getWechatPayQRinfo.timestamp, PaymentConfig.KEY);
                        string json = JsonConvert.SerializeObject(getWechatPayQRinfo);

                        var resporse = Utils.SendHttpRequest(PaymentConfig.WECHATQRURL, json);
                        var response = JsonConvert.DeserializeObject<WechatPayQRInfo>(resporse);

                        var qrcode = Utils.Code(response.data.code_url, 5, 10);
                        SelectedProduct.WechatQRSource = Utils.BitmapToBitmapImage(qrcode);
                        PaymentConfig.OrderNumber = response.data.outTradeId;
                        EasyPayHelper.AddOrder(response.data.outTradeId);
                    }
                    catch (Exception)
                    {
                        ////网络错误,请重试
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            MesgBox.ShowDialog("网络错误，请稍后再试", ThisWindow);
                        });
                    }
                    finally
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            LoadingVisibility = Visibility.Collapsed;
                        });
                    }
                }

                if (SelectedProduct.WechatQRSource != null)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        PayQRImage = SelectedProduct.WechatQRSource;

                        LoadingVisibility = Visibility.Collapsed;
                    });
                }
            });
            task.Start();
        }

        //联想支付二维码获取
        public void LevePayCheck()
        {
            // LenovoIntermodal payment: posts a JSON order to CreatePaymentUrl through RestSharp
            // with a 30-second timeout, using LyUserInfo's id and token rather than NPUser. The QR
            // image is cached in the item's WechatQRSource slot, so it shares that cache with
            // WechatPayCheck. An unsuccessful reply leaves no image and shows no message, and an
            // exception only hides the loader.
            LoadingVisibility = Visibility.Visible;
            var task = new Task(() =>
            {
                //没有生成过二维码
                if (SelectedProduct.WechatQRSource == null)
                {
                    try
                    {
                        RestRequest request = new RestRequest(PaymentConfig.CreatePaymentUrl, Method.POST, DataFormat.Json);
                        var shijian = Utils.GetInstallDateTime().ToString("yyyy-MM-dd HH:mm:ss") +
                                      "-" +
                                      Utils.GetUpdateDateTime().ToString("yyyy-MM-dd HH:mm:ss");
                        CreatePaymentModel modle = new CreatePaymentModel();
                        modle.userId = LyUserInfo.Instance.LenovoID;
                        modle.token = LyUserInfo.Instance.Token;
                        modle.functionId = SelectedProduct.ThisProduct.functionId.ToString();
                        // Partner order id: a 17-digit timestamp down to milliseconds, followed by
                        // a random number from 1000 to 9998 (Next's upper bound is exclusive), for
                        // 21 characters in all.
                        modle.partnerOrder = DateTime.Now.ToString("yyyyMMddHHmmssfff") + new Random().Next(1000, 9999);
                        modle.packageName = PaymentConfig.PACKAGE_NAME;
                        modle.productName =
                            $"{SelectedProduct.ThisProduct.subject}-{PaymentConfig.Lantanex_ChannelName}";
                        modle.productDesc =
                            $"{SelectedProduct.ThisProduct.subject}-{PaymentConfig.Lantanex_ChannelName}";
                        modle.vipLength =SelectedProduct.ThisProduct.buyCount;
                        // Double.Parse uses the current culture; a null PaymentAmount throws into
                        // the catch.
                        modle.price = Double.Parse(PaymentAmount);
                        modle.prices = PaymentAmount;
                        modle.installDate = shijian;
                        modle.ver = PaymentConfig.Lantanex_AUTH_PackageVersionCode;
                        request.AddJsonBody(modle);
                        var client = new RestClient { Timeout = 30000 };
                        var response = client.Post<HttpPurchaseMessageModel>(request);
                        if (response.IsSuccessful)
                        {
                            string oderId = response.Data.data.tradeNo;
                            // Only a successful response reaches this point; LenveoCode turns
                            // tradeUrl into the image that is cached and later shown.
                            var qrcode = Utils.LenveoCode(response.Data.data.tradeUrl, 20);
                            SelectedProduct.WechatQRSource = Utils.BitmapToBitmapImage(qrcode);
                            PaymentConfig.OrderNumber = oderId;
                            EasyPayHelper.AddOrder(oderId);
                        }
                    }
                    catch (Exception)
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            LoadingVisibility = Visibility.Collapsed;
                        });
                    }
                    finally
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            LoadingVisibility = Visibility.Collapsed;
                        });
                    }
                }

                if (SelectedProduct.WechatQRSource != null)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        PayQRImage = SelectedProduct.WechatQRSource;

                        LoadingVisibility = Visibility.Collapsed;
                    });
                }
            });
            task.Start();
        }

        #region 领取优惠券

        /// <summary>
        /// 领取优惠券
        /// </summary>
        public void PickupCoupons()
        {
            // Only role "b" claims a coupon. It saves the ticket and requests a QR code for the
            // current channel. It then runs DoLoaded on the calling thread, whereas Loaded runs it
            // on a task; DoLoaded rebuilds the list, selects index 2 and calls GenerateQR again
            // unless IsLenovoLYMode. The IsDisCountBPlane change is raised for every role.
            if ("b".Equals(EasyPayHelper.UsetRole))
            {
                //领取优惠券
                CouponsConfig.SaveReciveTicket();

                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal)
                {
                    LevePayCheck();
                }
                else
                {
                    if (IsWeChatPay)
                    {
                        WechatPayCheck();
                    }
                    else
                    {
                        AliPayCheck();
                    }
                }

                DoLoaded();
            }
            RaisePropertyChanged("IsDisCountBPlane"); //通知界面显示状态//
        }
        #endregion
        #region 联想SDK

        //成功触发的时间
        public void LenvoLoginAction(string statue)
        {
            // Only status "1" triggers anything. The refresh is posted to the UI thread and runs
            // only while a window named TorlaVexVIPWindow is open. Loaded already calls
            // CheckPromotionStatus, so it runs twice here; the null check on dispatcherTimer keeps
            // the second call from creating another timer.
            if ("1".Equals(statue))
            {
                //触发后 回调不在界面线程上,需要主动切换
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                 {
                     //检测当前窗口是否处于打开状态  未通过检测,直接返回
                     if (EasyPayHelper.CheckFormIsOpen("TorlaVexVIPWindow"))
                     {
                         //成功,刷新页面
                         Loaded();
                         CheckPromotionStatus();
                     }
                 });
            }
        }

        public void LenvoLoginSDKAction(string statue)
        {
        }

        /// <summary>
        /// On LenovoIntermodal, sets PaymentAmount above the product price by 51 for tier 13, 58
        /// for tier 12 and 15 for tier 3; for example, price 48 on tier 13 gives "99". Other tiers
        /// and platforms leave it unchanged. It needs SelectedProduct to be set, and a later
        /// GenerateQR resets PaymentAmount to the plain price.
        /// </summary>
        public void SetLevenModPaymentPrice()
        {
            if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal)
            {
                //联想版为加 ¥51 金额
                if (SelectedProduct.ThisProduct.buyCount == 13)
                {
                    PaymentAmount = (SelectedProduct.ThisProduct.price + 51d).ToString();
                }
                else if (SelectedProduct.ThisProduct.buyCount == 12)
                {
                    PaymentAmount = (SelectedProduct.ThisProduct.price + 58d).ToString();
                }
                else if (SelectedProduct.ThisProduct.buyCount == 3)
                {
                    PaymentAmount = (SelectedProduct.ThisProduct.price + 15d).ToString();
                }
            }
        }
        #endregion
        ///AB线上配置永久vip 原价  改为ab配置中金额
        public void OnlineConfigPrice(TorlaVexVipProductItemViewModel itemViewModel)
        {
            // Overrides an item's label from the A/B price table, reading "permanent" for tier 13,
            // "year" for 12 and "sixMonth" for 6. The entry is serialized and parsed back into a
            // dictionary so that any stored shape can be read by key. The label becomes "￥" plus
            // its "value" only when isCanConfigPrice allows; for example,
            // {"isOpen":"1","value":"199"} gives "￥199". With no table, no key, or the switch off,
            // the label is left as it is.
            if (EasyPayHelper.AbPriceDic != null)
            {
                if (itemViewModel.ThisProduct.buyCount == 13)
                {
                    if (EasyPayHelper.AbPriceDic.ContainsKey("permanent"))
                    {
                        EasyPayHelper.AbPriceDic.TryGetValue("permanent", out var itemObj);
                        Dictionary<string, object> dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(itemObj));
                        if (isCanConfigPrice(dict))
                        {
                            // A null "value" yields just "￥".
                            itemViewModel.Price = "￥" + dict["value"]?.ToString();
                        }
                    }
                }
                else if (itemViewModel.ThisProduct.buyCount == 12)
                {
                    if (EasyPayHelper.AbPriceDic.ContainsKey("year"))
                    {
                        EasyPayHelper.AbPriceDic.TryGetValue("year", out var itemObj);
                        Dictionary<string, object> dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(itemObj));
                        if (isCanConfigPrice(dict))
                        {
                            itemViewModel.Price = "￥" + dict["value"]?.ToString();
                        }
                    }
                }
                else if (itemViewModel.ThisProduct.buyCount == 6)
                {
                    if (EasyPayHelper.AbPriceDic.ContainsKey("sixMonth"))
                    {
                        EasyPayHelper.AbPriceDic.TryGetValue("sixMonth", out var itemObj);
                        Dictionary<string, object> dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(itemObj));
                        if (isCanConfigPrice(dict))
                        {
                            itemViewModel.Price = "￥" + dict["value"]?.ToString();
                        }
                    }
                }
            }
        }
        ///线上配置价格开关条件
        public bool isCanConfigPrice(Dictionary<string, object> dict)
        {
            // Returns true only when "isOpen" holds the string "1". After the JSON round trip a
            // JSON number 1 comes back as a long, and long.Equals("1") is false, so only a quoted
            // "1" turns the price on.
            if (dict.ContainsKey("isOpen"))
            {
                if (dict["isOpen"].Equals("1"))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
