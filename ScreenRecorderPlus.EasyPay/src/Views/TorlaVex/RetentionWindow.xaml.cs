/*
 * Shows a retention offer for a permanent product: it prices the item, shows a promotion with a
 * countdown, creates a payment QR code for the chosen method, and polls purchase state until the
 * user becomes VIP. The constructor prices a copy of the item, or falls back to a retain price,
 * and subscribes to three messenger tokens. Window_Loaded builds the UI, starts the countdown
 * timer, and for a logged-in user checks the WeChat option, which requests a QR code on a
 * background task, and starts the polling loop. Each this.Close() call here is preceded by setting
 * EasyPayHelper.PollingTimes to 10, and Window_Closing cancels the loop and stops the timer.
 */
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using RestSharp;
using DataFormat = RestSharp.DataFormat;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.EasyPay.LySDK;
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace ScreenRecorderPlus.EasyPay.Views.TorlaVex
{
    /// <summary>
    /// RetentionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RetentionWindow : Window
    {
        /// <summary>
        /// Created in Window_Loaded only once a user is logged in, and cancelled in Window_Closing;
        /// it stays null if no user ever logged in.
        /// </summary>
        private CancellationTokenSource tokenSource { get; set; }
        /// <summary>
        /// Read by the polling loop at the top of each pass, so cancellation takes effect within
        /// about one 200 ms delay.
        /// </summary>
        private CancellationToken token { get; set; }
        /// <summary>
        /// A non-null value keeps a second polling loop from starting when Window_Loaded runs again
        /// from Login or ReciverTicketAction.
        /// </summary>
        private Task CheckBuyStateTask { get; set; }
        /// <summary>
        /// Ticks every 100 ms to drive OnTick; the null check in Window_Loaded creates it only once
        /// across repeated loads.
        /// </summary>
        public DispatcherTimer dispatcherTimer { get; set; }
        /// <summary>
        /// Holds the product on display and caches its payment QR images, so switching payment
        /// methods reuses an existing order.
        /// </summary>
        private EasyPay.ViewModels.TorlaVex.TorlaVexVipProductItemViewModel PermanentItem { get; set; }
        /// <summary>
        /// The amount as a string, sent in each payment request; LenveoPayCheck parses it back with
        /// double.Parse.
        /// </summary>
        private string PaymentPrice { get; set; }
        public RetentionWindow(EasyPay.ViewModels.TorlaVex.TorlaVexVipProductItemViewModel permanentItem)
        {
            // MVVM Light captures the current dispatcher here; the background tasks below depend
            // on it for their CheckBeginInvokeOnUI calls, so it must run on the UI thread before
            // any of them.
            GalaSoft.MvvmLight.Threading.DispatcherHelper.Initialize();
            InitializeComponent();
            this.DataContext = new EasyPay.ViewModels.TorlaVex.RetentionViewModel();
            PermanentItem = permanentItem;
            if (PermanentItem != null)
            {
                // Clearing a cached WeChat QR makes the first WeChat selection request a new
                // order. The copy made below carries these values, because it copies property
                // values as they stand.
                PermanentItem.WechatQRSource = null;
                PermanentItem.IsUninstallWindow = true;
            }
            // A null response or an empty data list falls through to the retain-price branch.
            TorlaVexProductResponse response = Utils.GetSpecifyPrice();
            // Without a permanent item neither price is set: Window_Loaded closes the window.
            if (PermanentItem != null && response != null && response.data != null && response.data.Count > 0)
            {
                // Pricing a copy leaves the caller's item object unchanged. The copy is shallow,
                // so it replaces ThisProduct rather than editing the shared product.
                EasyPay.ViewModels.TorlaVex.TorlaVexVipProductItemViewModel temp = CopyProperties(permanentItem);
                // The price comes from the first returned product only.
                double price = response.data.First().price;
                temp.ThisProduct = response.data.First();
                // For example, a price of 199 becomes "￥199". The promotion text later strips the
                // "￥" sign back off.
                temp.Price = $"￥{price}";
                PermanentItem = temp;
                PaymentPrice = PermanentItem.ThisProduct.price.ToString();
            }
            else if (PermanentItem != null)
            {
                // No copy is made on this path, so the price written on the next line lands on the
                // product object the caller passed in.
                PaymentPrice = Utils.GetRetainPermanentItem(PermanentItem).ToString();
                PermanentItem.ThisProduct.price = double.Parse(PaymentPrice);
            }
            // Each token string routes messages to one handler: login status, coupon ticket, and
            // the close request from polling.
            Messenger.Default.Register<string>(this, "LenvoLogin", LenvoLoginAction);
            Messenger.Default.Register<string>(this, "ReciverTicket", ReciverTicketAction);
            Messenger.Default.Register<string>(this, "PollingCloseWindow", PollingCloseWindow);
            // Stays at 3 while this window is open; each close path here sets it back to 10.
            EasyPayHelper.PollingTimes = 3;
        }
        /// <summary>
        /// Builds a shallow copy through reflection. Every public property that can be both read
        /// and written is copied by value or reference, so reference-type values end up shared. It
        /// needs a parameterless constructor, and a null source makes GetValue throw.
        /// </summary>
        public static T CopyProperties<T>(T source) where T : new()
        {
            var target = new T();
            var properties =
                typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite);

            foreach (PropertyInfo property in properties)
            {
                property.SetValue(target, property.GetValue(source));
            }

            return target;
        }
        /// <summary>
        /// The argument is ignored. IsVip is checked on the calling thread and again on the UI
        /// thread, so the window closes only if the user is still VIP when the queued call runs.
        /// Any exception is swallowed.
        /// </summary>
        private void PollingCloseWindow(string Polling)
        {
            try
            {
                if (EasyPayHelper.IsVip)
                {
                    GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        if (EasyPayHelper.IsVip)
                        {
                            EasyPayHelper.PollingTimes = 10;
                            this.Close();
                        }
                    });
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Mouse handler from the XAML. Inside it, this.Close() resolves to Window.Close() because
        /// that overload has no parameters. The custom data event is sent only after the window has
        /// closed.
        /// </summary>
        private void Close(object sender, MouseButtonEventArgs e)
        {
            try
            {
                EasyPayHelper.PollingTimes = 10;
                this.Close();
                EasyPayHelper.SendCustomDataDelegate?.Invoke("VIP关闭", "挽留窗口");
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Also called directly with null arguments from Login and ReciverTicketAction, so each
        /// step has to be safe to repeat. The timer and the polling task are guarded by null checks
        /// for this.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // A user who is already VIP never sees the offer. They may get an expiry tip, and then
            // the window closes.
            if (EasyPayHelper.IsVip)
            {
                VipInfoTip vipInfoTip = null;
                if (PaymentConfig.IsTorlavexService || EasyPayHelper.IsUninstall)//超能力和单双12亲友码或卸载挽留界面弹出提示
                {
                    // Convert.ToDateTime on a null string returns DateTime.MinValue, so a missing
                    // user or expiry shows as "0001.01.01" instead of throwing.
                    vipInfoTip = new VipInfoTip(Convert.ToDateTime(PaymentConfig.NPUser?.timeExpire).ToString("yyyy.MM.dd"));
                }
                if (vipInfoTip != null)
                {
                    vipInfoTip.Owner = this;
                    // ShowDialog blocks until the tip is closed, so this window closes only after
                    // the tip does.
                    vipInfoTip.ShowDialog();
                }
                EasyPayHelper.PollingTimes = 10;
                this.Close();
                return;
            }
            if (EasyPayHelper.IsUninstall)
            {
                tbNoPromotionTitle.Text = "不要错过这个机会";
            }
            // Draws a QR code of a fixed web address as a placeholder. A payment QR replaces it
            // once a payment option is checked.
            imgPayQR.Source = Utils.BitmapToBitmapImage(Utils.Code("https://www.recorder-apps.example/cn/", 5, 10));
            if (PermanentItem == null)//服务端未返回永久版
            {
                EasyPayHelper.PollingTimes = 10;
                this.Close();
                return;
            }
            // Exactly one of three modes applies: an open campaign, a positive remaining retain
            // time, or no promotion, which hides the promotion UI.
            if (EasyPayHelper.ActiveModel.ActiveOpen)
            {
                tbFullMinus.Text = string.Format("{0}元优惠券", 10);
                spPromotion.Visibility = Visibility.Visible;
                wpCountDown.Visibility = Visibility.Visible;
                // Without an Application the timer uses the current thread's dispatcher at default
                // priority. Otherwise it runs on the application dispatcher at Render priority.
                if (dispatcherTimer == null)
                {
                    if (Application.Current == null)
                    {
                        dispatcherTimer = new DispatcherTimer();
                        dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                        dispatcherTimer.Tick += new EventHandler(OnTick);
                    }
                    else
                    {
                        dispatcherTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 100),
                            DispatcherPriority.Render, new EventHandler(OnTick), Application.Current.Dispatcher);
                    }
                    dispatcherTimer.Start();
                }
            }
            else if (PaymentConfig.TimeRemaining > new TimeSpan(0))
            {
                // The price is shown without its currency sign; for example, "￥199" yields the
                // number 199 in the text.
                tbFullMinus.Text = string.Format("满{0}元立减200元", PermanentItem.Price.Replace("￥", ""));
                #region 地推优惠券赠送
                // For these platforms the coupon text overrides the full-minus text only when the
                // user role is "b".
                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.SEM
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.QH360SEM
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.Put
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.TJ
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.OB
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.ALD
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.Lenovo
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.YS2345
                    || PayServicesPlatform.BaoYing == PaymentConfig.ServicesPlatform
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.Tencent
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.Huawei
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.Onlinedown
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.Qihu360
                    )
                {
                    if ("b".Equals(EasyPayHelper.UsetRole))
                    {
                        tbFullMinus.Text = string.Format("{0}元优惠券", 10);
                        tbCouponsText.Text = string.Format("活动{0}+优惠券{1}」", 200, 10);

                    }
                }
                // These checks run in order and the last match wins. For example, the platform
                // tested on the Tencent line below sets the coupon text even with role "a",
                // because that check ignores the role.
                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal && "a".Equals(EasyPayHelper.Double12ActiveRole))
                {
                    tbFullMinus.Text = $"双12全场半价优惠";
                    tbCouponsText.Text = $"";
                }
                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.Tencent)
                {
                    tbFullMinus.Text = string.Format("{0}元优惠券", 10);
                    tbCouponsText.Text = string.Format("活动{0}+优惠券{1}」", 200, 10);
                }
                spPromotion.Visibility = Visibility.Visible;
                wpCountDown.Visibility = Visibility.Visible;
                if (dispatcherTimer == null)
                {
                    if (Application.Current == null)
                    {
                        dispatcherTimer = new DispatcherTimer();
                        dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                        dispatcherTimer.Tick += new EventHandler(OnTick);
                    }
                    else
                    {
                        dispatcherTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 100),
                            DispatcherPriority.Render, new EventHandler(OnTick), Application.Current.Dispatcher);
                    }
                    dispatcherTimer.Start();
                }
                #endregion
            }
            else
            {
                // With no promotion running, the original price and the promotion panel are hidden
                // and no countdown timer is started.
                bdNoPromotion.Visibility = Visibility.Visible;
                tbOriginalPrice.Visibility = Visibility.Hidden;
                spPromotion.Visibility = Visibility.Hidden;
            }

            tbOriginalPrice.Text = PermanentItem.Price_average;
            tbPrice.Text = PaymentPrice;
            // The original price is forced visible only for role "b" during an open campaign; in
            // the other cases it keeps its current visibility.
            if ("b".Equals(EasyPayHelper.UsetRole))
            {
                if (EasyPayHelper.ActiveModel.ActiveOpen)
                {
                    tbOriginalPrice.Visibility = Visibility.Visible;
                }
            }
            if (PaymentConfig.NPUser != null)
            {
                // WPF raises Checked only when IsChecked changes to true. This fires
                // rbWechat_Checked, and with it a QR request, only if the option was not already
                // checked.
                rbWechat.IsChecked = true;
                tbLogin.Visibility = Visibility.Hidden;
                bdNotLoggedOnMask.Visibility = Visibility.Hidden;
            }
            if (PaymentConfig.NPUser != null && CheckBuyStateTask == null)
            {
                tokenSource = new CancellationTokenSource();
                token = tokenSource.Token;
                // Resets this flag before polling starts, on each new loop.
                EasyPayHelper.CannotSendPurchase = false;
                // Each pass takes the expiry string, asks the server for purchase state, and reads
                // the expiry again. The window closes once the user is VIP and the new expiry
                // compares greater than the old one. String.CompareTo(null) returns a positive
                // value, so an expiry that appears where there was none also counts.
                CheckBuyStateTask = new Task(async () =>
                {
                    while (true)
                    {
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }
                        if (PaymentConfig.NPUser != null)
                        {
                            string beforePayExpireInfo = PaymentConfig.NPUser.timeExpire;
                            if (PaymentConfig.IsLenovoLYMode)
                            {
                                // The purchase check to use depends on the mode; the item and flag
                                // passed are the same either way.
                                EasyPayHelper.CheckLenvoTorlaVexBuyState(PermanentItem, true);
                            }
                            else
                            {
                                EasyPayHelper.CheckTorlaVexBuyState(PermanentItem, true);
                            }
                            string afterPayExpireInfo = PaymentConfig.NPUser.timeExpire;
                            if (EasyPayHelper.IsVip && !string.IsNullOrEmpty(afterPayExpireInfo) && afterPayExpireInfo.CompareTo(beforePayExpireInfo) > 0)
                            {
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    EasyPayHelper.PollingTimes = 10;
                                    this.Close();
                                });
                            }
                        }
                        // Sets the polling interval to roughly five checks per second until the
                        // token is cancelled.
                        await Task.Delay(200);
                    }
                });
                CheckBuyStateTask.Start();
            }
        }
        /// <summary>
        /// Refreshes the countdown and closes the window when time runs out. Under the double-12
        /// role or an open campaign, the four fields show days, hours, minutes and seconds. For
        /// example, 1 day 2 h 3 m 4 s shows as 01 02 03 04. The retain branch shows hours, minutes,
        /// seconds and three-digit milliseconds instead.
        /// </summary>
        private void OnTick(object sender, EventArgs e)
        {
            if ("a".Equals(EasyPayHelper.Double12ActiveRole))
            {
                PaymentConfig.TimeRemaining = EasyPayHelper.SetLevenoUniConfigTimeSpan(EasyPayHelper.Double12EndTime);

                tbHour.Text = PaymentConfig.TimeRemaining.Days.ToString().PadLeft(2, '0');
                tbMin.Text = PaymentConfig.TimeRemaining.Hours.ToString().PadLeft(2, '0');
                tbSec.Text = PaymentConfig.TimeRemaining.Minutes.ToString().PadLeft(2, '0');
                tbMinSec.Text = PaymentConfig.TimeRemaining.Seconds.ToString().PadLeft(2, '0');
            }
            else if (EasyPayHelper.ActiveModel.ActiveOpen)
            {
                PaymentConfig.TimeRemaining = EasyPayHelper.SetConfigTimeSpan();
                tbHour.Text = PaymentConfig.TimeRemaining.Days.ToString().PadLeft(2, '0');
                tbMin.Text = PaymentConfig.TimeRemaining.Hours.ToString().PadLeft(2, '0');
                tbSec.Text = PaymentConfig.TimeRemaining.Minutes.ToString().PadLeft(2, '0');
                tbMinSec.Text = PaymentConfig.TimeRemaining.Seconds.ToString().PadLeft(2, '0');
            }
            else
            {
                // The retain countdown runs for 24 hours from the config file's creation time. For
                // example, a file created 5 hours ago leaves 19 hours. Once that window has
                // passed, the 24 hours are counted from RetainDateTime instead.
                System.DateTime creationTime = System.IO.File.GetCreationTime(PaymentConfig.newConfigPath);
                TimeSpan differenceTime = System.DateTime.Now - creationTime;
                TimeSpan retainTime = TimeSpan.FromDays(1) - differenceTime;
                if (retainTime < new TimeSpan(0))
                {
                    PaymentConfig.TimeRemaining = TimeSpan.FromDays(1) - (DateTime.Now - PaymentConfig.RetainDateTime);
                }
                else
                {
                    PaymentConfig.TimeRemaining = TimeSpan.FromDays(1) - (DateTime.Now - creationTime);
                }
                tbHour.Text = PaymentConfig.TimeRemaining.Hours.ToString().PadLeft(2, '0');
                tbMin.Text = PaymentConfig.TimeRemaining.Minutes.ToString().PadLeft(2, '0');
                tbSec.Text = PaymentConfig.TimeRemaining.Seconds.ToString().PadLeft(2, '0');
                tbMinSec.Text = PaymentConfig.TimeRemaining.Milliseconds.ToString().PadLeft(3, '0');
            }
            // A negative remaining time stops the timer and detaches OnTick, so no tick touches a
            // closed window. The window then closes and EasyPayHelper.ChangeTimeSpan is called.
            if (PaymentConfig.TimeRemaining < new TimeSpan(0))
            {
                dispatcherTimer.Stop();
                dispatcherTimer.Tick -= new EventHandler(OnTick);
                EasyPayHelper.PollingTimes = 10;
                this.Close();
                EasyPayHelper.ChangeTimeSpan();
            }
        }
        /// <summary>
        /// The platform check picks LenveoPayCheck, which stores its QR in the same WechatQRSource
        /// slot that WeChat uses.
        /// </summary>
        private void rbWechat_Checked(object sender, RoutedEventArgs e)
        {
            if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal)
            {
                LenveoPayCheck();
                PaymentConfig.SelectedPayment = "Lenovo";
                return;
            }
            else
            {
                WechatPayCheck();
                PaymentConfig.SelectedPayment = "wechat";
            }
        }
        private void rbAli_Checked(object sender, RoutedEventArgs e)
        {
            AliPayCheck();
            PaymentConfig.SelectedPayment = "alipay";
        }
        /// <summary>
        /// Runs off the UI thread. If no Alipay QR is cached, it builds a signed order request,
        /// posts it, turns the returned qr_code into an image, and records the order number.
        /// Caching the image on the item means switching back reuses the same order. Any failure
        /// shows a network error dialog on the UI thread.
        /// </summary>
        private void AliPayCheck()
        {
            new Task(() =>
            {
                if (PermanentItem.AliQRSource == null)
                {
                    try
                    {
                        GetALiPayQRInfo getALiPayQRInfo = new GetALiPayQRInfo();
                        getALiPayQRInfo.app_id = PaymentConfig.ALIAPPID;
                        // A GUID without hyphens is 32 hex characters, so the substring keeps all
                        // of them.
                        getALiPayQRInfo.noncestr = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
                        getALiPayQRInfo.vipType = PermanentItem.ThisProduct.buyCount.ToString();
                        getALiPayQRInfo.userId = PaymentConfig.NPUser.realUserId;
                        getALiPayQRInfo.packageName = PaymentConfig.PACKAGE_NAME;
                        getALiPayQRInfo.total_amount = PaymentPrice;
                        // The body carries the install and update times joined by "-".
                        string sufixStrTime = Utils.GetInstallDateTime().ToString("yyyy-MM-dd HH:mm:ss") + "-" +
                            Utils.GetUpdateDateTime().ToString("yyyy-MM-dd HH:mm:ss");
                        getALiPayQRInfo.body = sufixStrTime;
                        getALiPayQRInfo.subject = PermanentItem.ThisProduct.subject
                            + "-" + Utils.GetDescription(PaymentConfig.ServicesPlatform);
                        getALiPayQRInfo.timestamp = Utils.GetTimeStamp();
                        getALiPayQRInfo.head = new Head();
                        getALiPayQRInfo.head.flavorName = "windows";
                        getALiPayQRInfo.head.packagename = PaymentConfig.PACKAGE_NAME;
                        getALiPayQRInfo.head.versioncode = PaymentConfig.Lantanex_AUTH_PackageVersionCode;
                        // The signature covers only the nonce and timestamp with the configured
                        // key.
                        getALiPayQRInfo.sign = Utils.GetSign(getALiPayQRInfo.noncestr, getALiPayQRInfo.timestamp, PaymentConfig.KEY);
                        string json = JsonConvert.SerializeObject(getALiPayQRInfo);
                        var aLiPayQRInfo =
                            JsonConvert.DeserializeObject<ALiPayQRInfo>(Utils.SendHttpRequest(PaymentConfig.ALIPAYQRURL,
                            json, "application/json"));

                        Bitmap bitmap;
                        bitmap = Utils.Code(aLiPayQRInfo.data.qr_code, 5, 10);
                        PermanentItem.AliQRSource = Utils.BitmapToBitmapImage(bitmap);
                        PaymentConfig.OrderNumber = aLiPayQRInfo.data.out_trade_no;

                        EasyPayHelper.AddOrder(aLiPayQRInfo.data.out_trade_no);
                    }
                    catch (Exception)
                    {
                        GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            MesgBox.ShowDialog("网络错误，请稍后再试", this);
                        });
                    }
                }
                // The cached image is also shown on this path, whether it was just created or
                // reused. If the request failed, the current image stays.
                if (PermanentItem.AliQRSource != null)
                {
                    GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        imgPayQR.Source = PermanentItem.AliQRSource;
                    });
                }
            }).Start();
        }
        /// <summary>
        /// Same flow as AliPayCheck for WeChat. The order is cached in WechatQRSource, and the
        /// amount goes in total_fee, with vipType set from buyCount without conversion.
        /// </summary>
        private void WechatPayCheck()
        {
            new Task(() =>
            {
                if (PermanentItem.WechatQRSource == null)
                {
                    try
                    {
                        GetWechatPayQRInfo getWechatPayQRInfo = new GetWechatPayQRInfo();
                        getWechatPayQRInfo.appid = PaymentConfig.WECHATPAYAPPID;
                        getWechatPayQRInfo.noncestr = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
                        getWechatPayQRInfo.vipType = PermanentItem.ThisProduct.buyCount;
                        getWechatPayQRInfo.userId = PaymentConfig.NPUser.realUserId;
                        getWechatPayQRInfo.packageName = PaymentConfig.PACKAGE_NAME;
                        getWechatPayQRInfo.total_fee = PaymentPrice;
                        string sufixStrTime = Utils.GetInstallDateTime().ToString("yyyy-MM-dd HH:mm:ss") + "-" +
                            Utils.GetUpdateDateTime().ToString("yyyy-MM-dd HH:mm:ss");
                        getWechatPayQRInfo.attach = sufixStrTime;
                        getWechatPayQRInfo.head = new Head();
                        getWechatPayQRInfo.head.flavorName = "windows";
                        getWechatPayQRInfo.head.packagename = PaymentConfig.PACKAGE_NAME;
                        getWechatPayQRInfo.head.versioncode = PaymentConfig.Lantanex_AUTH_PackageVersionCode;
                        getWechatPayQRInfo.subject = PermanentItem.ThisProduct.subject
                            + "-" + Utils.GetDescription(PaymentConfig.ServicesPlatform);
                        getWechatPayQRInfo.body = PermanentItem.ThisProduct.subject
                            + "-" + Utils.GetDescription(PaymentConfig.ServicesPlatform);
                        getWechatPayQRInfo.timestamp = Utils.GetTimeStamp();
                        // If no internal IP is found, the null-conditional operator leaves this
                        // field null.
                        getWechatPayQRInfo.spbill_create_ip = Utils.GetInternalIP()?.ToString();
                        getWechatPayQRInfo.sign = Utils.GetSign(getWechatPayQRInfo.noncestr, getWechatPayQRInfo.timestamp, PaymentConfig.KEY);
                        string json = JsonConvert.SerializeObject(getWechatPayQRInfo);
                        var wechatPayQRInfo =
                            JsonConvert.DeserializeObject<WechatPayQRInfo>(Utils.SendHttpRequest(PaymentConfig.WECHATQRURL, json, "application/json"));

                        Bitmap bitmap;
                        bitmap = Utils.Code(wechatPayQRInfo.data.code_url, 5, 10);
                        PermanentItem.WechatQRSource = Utils.BitmapToBitmapImage(bitmap);
                        PaymentConfig.OrderNumber = wechatPayQRInfo.data.outTradeId;

                        EasyPayHelper.AddOrder(wechatPayQRInfo.data.outTradeId);
                    }
                    catch (Exception)
                    {
                        GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            MesgBox.ShowDialog("网络错误，请稍后再试", this);
                        });
                    }
                }
                if (PermanentItem.WechatQRSource != null)
                {
                    GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        imgPayQR.Source = PermanentItem.WechatQRSource;
                    });
                }
            }).Start();
        }
        /// <summary>
        /// Creates an order through a REST POST with a 30-second timeout, showing the loading
        /// overlay while the call runs. Its QR shares the WechatQRSource cache with WeChat. A
        /// response that is not successful leaves the cache empty, so nothing is shown and no
        /// dialog appears.
        /// </summary>
        private void LenveoPayCheck()
        {
            new Task(() =>
            {
                if (PermanentItem.WechatQRSource == null)
                {
                    try
                    {
                        GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            loadingGd.Visibility = Visibility.Visible;
                        });


                        RestSharp.RestRequest request = new RestRequest(PaymentConfig.CreatePaymentUrl, Method.POST, DataFormat.Json);
                        string sufixStrTime = Utils.GetInstallDateTime().ToString("yyyy-MM-dd HH:mm:ss") + "-" +
                            Utils.GetUpdateDateTime().ToString("yyyy-MM-dd HH:mm:ss");
                        CreatePaymentModel createPayment = new CreatePaymentModel()
                        {
                            userId = LyUserInfo.Instance.LenovoID,
                            token = LyUserInfo.Instance.Token,
                            functionId = PermanentItem.ThisProduct.functionId.ToString(),
                            packageName = PaymentConfig.PACKAGE_NAME,
                            partnerOrder = DateTime.Now.ToString("yyyyMMddHHmmssfff") + new Random().Next(1000, 9999).ToString(),
                            productName = PermanentItem.ThisProduct.subject + "-" + PaymentConfig.Lantanex_ChannelName,
                            productDesc = PermanentItem.ThisProduct.subject + "-" + PaymentConfig.Lantanex_ChannelName,
                            vipLength = PermanentItem.ThisProduct.buyCount,
                            price = double.Parse(PaymentPrice),
                            prices = PaymentPrice,
                            installDate = sufixStrTime,
                            ver = PaymentConfig.Lantanex_AUTH_PackageVersionCode
                        };
                        request.AddJsonBody(createPayment);
                        var client = new RestClient()
                        {
                            Timeout = 30000
                        };
                        var response = client.Post<HttpPurchaseMessageModel>(request);
                        if (response.IsSuccessful)
                        {
                            string tradeNo = response.Data.data.tradeNo;
                            Bitmap bitmap;
                            bitmap = Utils.LenveoCode(response.Data.data.tradeUrl, 20);
                            PermanentItem.WechatQRSource = Utils.BitmapToBitmapImage(bitmap);
                            PaymentConfig.OrderNumber = tradeNo;

                            EasyPayHelper.AddOrder(tradeNo);
                        }
                    }
                    catch (Exception)
                    {
                        GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            loadingGd.Visibility = Visibility.Hidden;
                            MesgBox.ShowDialog("网络错误，请稍后再试", this);
                        });
                    }
                    finally
                    {
                        // Hides the overlay whether the request succeeded, failed or returned an
                        // error.
                        GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            loadingGd.Visibility = Visibility.Hidden;
                        });
                    }
                }

                if (PermanentItem.WechatQRSource != null)
                {
                    GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        imgPayQR.Source = PermanentItem.WechatQRSource;
                        loadingGd.Visibility = Visibility.Hidden;
                    });
                }
            }).Start();
        }
        /// <summary>
        /// Shows the personal center window, then runs Window_Loaded again so that, if NPUser is
        /// now set, WeChat gets selected and the polling loop starts.
        /// </summary>
        private void Login(object sender, MouseButtonEventArgs e)
        {
            EasyPayHelper.ShowPersonalCenterWindow(true, this);
            Window_Loaded(null, null);
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The token source is null unless a user was logged in when the window loaded.
            tokenSource?.Cancel();
            // The countdown stops with the window, so no tick touches or closes it once closed.
            dispatcherTimer?.Stop();
        }
        /// <summary>
        /// While retain time remains, for role "b" on the listed platforms, both cached QR codes
        /// are dropped so that new orders get created. WeChat is unchecked first so that the check
        /// in Window_Loaded raises Checked again.
        /// </summary>
        public void ReciverTicketAction(string reciver)
        {
            if (PaymentConfig.TimeRemaining > new TimeSpan(0))
            {
                if ("b".Equals(EasyPayHelper.UsetRole))
                {
                    if (PaymentConfig.ServicesPlatform == PayServicesPlatform.SEM
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.Huawei
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.QH360SEM
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.Put
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.TJ
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.OB
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.ALD
                    )
                    {
                        PermanentItem.WechatQRSource = null;
                        PermanentItem.AliQRSource = null;
                        rbWechat.IsChecked = false;
                        Window_Loaded(null, null);
                    }
                }
            }
        }
        /// <summary>
        /// Only status "1" is handled. It updates the login UI and checks WeChat on the UI thread,
        /// but does not start the polling loop; only Window_Loaded does that.
        /// </summary>
        public void LenvoLoginAction(string statue)
        {
            if ("1".Equals(statue))
            {
                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    if (PaymentConfig.NPUser != null)
                    {
                        rbWechat.IsChecked = true;
                        tbLogin.Visibility = Visibility.Hidden;
                        bdNotLoggedOnMask.Visibility = Visibility.Hidden;
                    }
                });
            }
        }
    }
}
