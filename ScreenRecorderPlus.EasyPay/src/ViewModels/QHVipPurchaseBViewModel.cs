/*
 * Backs a VIP purchase dialog. It loads products from Utils.GetTorlaVexProductInfos, rewrites
 * their prices into PurchaseItems, selects the longest plan, and turns a payment order for the
 * selection into a QR code image. OnLoad subscribes to countdown and login events, registers
 * Messenger tokens, builds the products and then sets the login status. The UserLoginStatus setter
 * and the plan, coupon and payment-channel commands all end in GeneratedQRCode, which keeps orders
 * in the shared EasyPayHelper.QRCodes list so a reselected item reuses its code. After a new
 * order, QHSdkPing waits for the payment callback, polls the VIP state and closes the dialog with
 * Result true once the user is VIP.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.EasyPay.Models;
using ScreenRecorderPlus.EasyPay.Tool;
using ScreenRecorderPlus.EasyPay.Views;
using SDK360Pay;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ScreenRecorderPlus.EasyPay.ViewModels
{
    /// <summary>
    /// Implements IDialogResultable&lt;bool&gt;, so the hosting HandyControl dialog reads Result
    /// and closes through CloseAction. The paths that close because the user became VIP, or because
    /// of the CloseQHVIP or CloseSaveVideoLimit messages, set Result to true before invoking
    /// CloseAction.
    /// </summary>
    public class QHVipPurchaseBViewModel : ViewModelBase, IDialogResultable<bool>
    {
        /// <summary>
        /// Seeded from the logged-in user's realUserId when the view model is constructed, and null
        /// if nobody is logged in then. LenvoLoginAction refreshes it through UserName.
        /// </summary>
        private string uerName = PaymentConfig.NPUser?.realUserId;
        private string source = "直接购买";
        private bool isWechatPay = true;
        /// <summary>
        /// Starts at 50. GeneratePrivilege and PriceSelectionChange raise it to 100, for the
        /// recommended plan and for VIPType 13, and nothing here lowers it again.
        /// </summary>
        private double priceDiscountCoupon = 50;
        /// <summary>
        /// Anonymous objects let XAML bind to HeadImg, Ask, Img and Result by property name. Each
        /// entry pairs a question with an answer and two pack URI images from assembly resources.
        /// </summary>
        public List<object> AskLists { get; set; } = new List<object>()
        {
            new {HeadImg="pack://application:,,,/ScreenRecorderPlus.EasyPay;component/Resource/Images/Image/vip_user_icon.png" ,Ask="这个永久是付完钱之后，一直可以用吗？",Img="pack://application:,,,/EasyPay;component/Image/vip_user_icon1.png",Result="是的，我都用了好几年了，没有再付过钱，一直新增功能，也没有额外收费。"},
            new {HeadImg="pack://application:,,,/ScreenRecorderPlus.EasyPay;component/Resource/Images/Image/vip_user_icon2.png" ,Ask="录制效果好吗？",Img="pack://application:,,,/ScreenRecorderPlus.EasyPay;component/Resource/Images/Image/vip_user_icon3.png",Result="效果还挺好的，我觉得很清晰，网上很多都有广告，还会往电脑里面装很多垃圾软件和病毒，这个很干净很放心。"},
            new {HeadImg="pack://application:,,,/ScreenRecorderPlus.EasyPay;component/Resource/Images/Image/vip_user_icon4.png" ,Ask="买了会员后，会不会有问题没人搭理？",Img="pack://application:,,,/ScreenRecorderPlus.EasyPay;component/Resource/Images/Image/vip_user_icon5.png",Result="之前用久了忘记会员账号，直接扫软件内的二维码在公众号找客服，立马就有人回复很快就给我找回了，有耐心人也热情，挺好的。"},
            new {HeadImg="pack://application:,,,/ScreenRecorderPlus.EasyPay;component/Resource/Images/Image/vip_user_icon6.png" ,Ask="会员买了之后可以几台设备用呢？",Img="pack://application:,,,/ScreenRecorderPlus.EasyPay;component/Resource/Images/Image/vip_user_icon7.png",Result="没看到有限制，我工作有几台电脑，目前共用一个会员都没有限制，都能同时用。"},
        };
        /// <summary>
        /// Raw product response from the last GeneratePrivilege run. It is reset to null at the
        /// start of that run and set only when data came back. GeneratedQRCode does nothing while
        /// it is null, IsShowDiscount follows it, and OnClose hands it to the retention dialog.
        /// GeneratePrivilege overwrites its item prices in place.
        /// </summary>
        public TorlaVexProductResponse PriceResult;

        #region 字段
        private TimeSpan countDownTimeSpan;

        private LoginStatus loginStatus;

        private bool isDispalyLoginView;

        private bool isAliPay;

        private bool isShowProgressBar;

        private BitmapImage qRCode;

        /// <summary>
        /// Backing field for GetPrivilegeStatus. Writing it directly skips the change notifications
        /// the property raises.
        /// </summary>
        public PrivilegeStatus getPrivilegeStatus;

        private PurchaseItem selectedPurchaseItem;

        /// <summary>
        /// 购买避免双击
        /// </summary>
        private bool purchaseDoubleClickPrevent;

        /// <summary>
        /// 窗口返回值
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// 关闭动作
        /// </summary>
        public Action CloseAction { get; set; }

        /// <summary>
        /// 续费倒计时
        /// </summary>
        public TimeSpan CountDownTimeSpan
        {
            get { return countDownTimeSpan; }
            // Set with broadcast true sends an MvvmLight PropertyChangedMessage through the
            // Messenger as well as raising PropertyChanged. The other Set calls in this class do
            // the same.
            set { Set<TimeSpan>(nameof(CountDownTimeSpan), ref countDownTimeSpan, value, true); }
        }
        #endregion

        /// <summary>
        /// 用户登录状态
        /// </summary>
        public LoginStatus UserLoginStatus
        {
            get
            {
                return loginStatus;
            }
            set
            {
                // Writes the field without Set, so only the derived flags below are raised, not
                // UserLoginStatus itself. Every assignment, even of the same value, also requests
                // a QR code.
                loginStatus = value;
                RaisePropertyChanged(nameof(IsShowCircleProgress));
                RaisePropertyChanged(nameof(IsShowReadyBuy));
                // The LenovoIntermodal platform uses LoginType.LenovoLY. Other platforms use
                // WeChat here, and IsAliPay is not consulted.
                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal)
                {
                    GeneratedQRCode(LoginType.LenovoLY);
                }
                else
                {
                    GeneratedQRCode(LoginType.Wechat);
                }

            }
        }

        /// <summary>
        /// 显示登录界面
        /// </summary>
        public bool IsDispalyLoginView
        {
            get { return isDispalyLoginView; }
            set { Set<bool>(nameof(IsDispalyLoginView), ref isDispalyLoginView, value, true); }
        }

        /// <summary>
        /// 用户名称
        /// </summary>
        public string UserName
        {
            get { return uerName; }
            set { Set<string>(nameof(UserName), ref uerName, value, true); }

        }


        /// <summary>
        /// 渠道来源
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// 支付宝支付
        /// </summary>
        public bool IsAliPay
        {
            get { return isAliPay; }
            set { Set<bool>(nameof(IsAliPay), ref isAliPay, value, true); }
        }

        /// <summary>
        /// 微信支付
        /// </summary>
        public bool IsWechatPay
        {
            get { return isWechatPay; }
            set { Set<bool>(nameof(IsWechatPay), ref isWechatPay, value, true); }
        }

        /// <summary>
        /// 立减
        /// </summary>
        public double PriceDiscountCoupon
        {
            get { return priceDiscountCoupon; }
            set { Set<double>(nameof(PriceDiscountCoupon), ref priceDiscountCoupon, value, true); }
        }

        public string PayChannel { get; set; }

        public string PurchaseOrder { get; set; }




        /// <summary>
        /// 是否显示进度条
        /// </summary>
        public bool IsShowProgressBar
        {
            get { return isShowProgressBar; }
            set { Set<bool>(nameof(IsShowProgressBar), ref isShowProgressBar, value, true); }
        }

        /// <summary>
        /// 二维码
        /// </summary>
        public BitmapImage QRCode
        {
            get { return qRCode; }
            set { Set<BitmapImage>(nameof(QRCode), ref qRCode, value, true); }
        }

        /// <summary>
        /// 加载指令
        /// </summary>
        public RelayCommand LoadCommand { get; set; }

        /// <summary>
        /// 关闭指令
        /// </summary>
        public RelayCommand CloseCommand { get; set; }

        /// <summary>
        /// 登录指令
        /// </summary>
        public RelayCommand LoginCommand { get; set; }

        /// <summary>
        /// 联系我们
        /// </summary>
        public RelayCommand ContactUsCommand { get; set; }

        /// <summary>
        /// 支付宝指令
        /// </summary>
        public RelayCommand AliPayCommand { get; set; }

        /// <summary>
        /// 微信指令
        /// </summary>
        public RelayCommand WechatCommand { get; set; }

        /// <summary>
        /// 立即续费
        /// </summary>
        public RelayCommand SwellImmediatelyCommand { get; set; }

        /// <summary>
        /// 套餐类型改变
        /// </summary>
        public RelayCommand PriceSelectionChangeCommand { get; set; }

        /// <summary>
        /// 获取会员权益的状态（vip页面上方显示的会员权益状态）
        /// </summary>
        public PrivilegeStatus GetPrivilegeStatus
        {
            get { return getPrivilegeStatus; }
            set
            {
                // Same pattern as UserLoginStatus: only the dependent visibility flags are raised.
                getPrivilegeStatus = value;
                RaisePropertyChanged(nameof(IsShowCircleProgress));
                RaisePropertyChanged(nameof(IsShowReloading));
                RaisePropertyChanged(nameof(IsShowVIPPrivilege));
            }
        }

        /// <summary>
        /// 之前选中项
        /// </summary>
        public PurchaseItem PreviousSelectedPurchaseItem { get; set; }

        /// <summary>
        /// 当前选中项
        /// </summary>
        public PurchaseItem SelectedPurchaseItem
        {
            get { return selectedPurchaseItem; }
            set
            {
                // Changing the selection does not by itself regenerate the QR code.
                // PriceSelectionChange does that, and GeneratePrivilege calls GeneratedQRCode
                // after it selects an item.
                Set<PurchaseItem>(nameof(SelectedPurchaseItem), ref selectedPurchaseItem, value, true);
                Console.WriteLine(value?.Price);
            }
        }

        /// <summary>
        /// 显示会员权益(是否已经是会员)
        /// </summary>
        public bool IsShowVIPPrivilege
        {
            get
            {
                return GetPrivilegeStatus == PrivilegeStatus.Suc;
            }
        }

        /// <summary>
        /// 加载中(登录或会员权益)
        /// </summary>
        public bool IsShowCircleProgress => UserLoginStatus == LoginStatus.Loading || GetPrivilegeStatus == PrivilegeStatus.Loading;

        /// <summary>
        /// 已登录，可以购买
        /// </summary>
        public bool IsShowReadyBuy => UserLoginStatus == LoginStatus.Suc;

        /// <summary>
        /// 会员权益获取失败，可重新加载
        /// </summary>
        public bool IsShowReloading => GetPrivilegeStatus == PrivilegeStatus.Fail;

        /// <summary>
        /// 价格已取到，显示优惠
        /// </summary>
        public bool IsShowDiscount => PriceResult != null;

        /// <summary>
        /// These two flags split IsShowDiscount by PaymentConfig.IsTorlavexService, so at most one
        /// of them is true. Because they are computed rather than stored, GeneratePrivilege raises
        /// them explicitly together with IsShowDiscount.
        /// </summary>
        public bool IsShowDiscountNative => IsShowDiscount && PaymentConfig.IsTorlavexService;

        public bool IsShowDiscountMicrosoft => IsShowDiscount && !PaymentConfig.IsTorlavexService;

        /// <summary>
        /// 购买按钮双击避免
        /// </summary>
        public bool PurchaseDoubleClickPrevent
        {
            get { return purchaseDoubleClickPrevent; }
            set { purchaseDoubleClickPrevent = value; }
        }


        /// <summary>
        /// Rebuilt by GeneratePrivilege, holding one entry for each product whose buyCount is 3, 12
        /// or 13.
        /// </summary>
        public ObservableCollection<PurchaseItem> PurchaseItems { get; set; } = new ObservableCollection<PurchaseItem>();

        private int VipPageShowTimes { get; set; }
        #region
        /// <summary>
        /// Defaults to true, so the first build offers the permanent plan at its reduced price.
        /// </summary>
        private bool isUseCoupon = true;

        /// <summary>
        /// 是否使用优惠券
        /// </summary>
        public bool IsUseCoupon
        {
            get { return isUseCoupon; }
            set
            {
                Set<bool>(nameof(IsUseCoupon), ref isUseCoupon, value, true);
                // Rebuilds the whole product list, which reselects the top plan and requests a
                // fresh QR code. GeneratePrivilege reads IsUseCoupon to price the permanent plan:
                // 98 with the coupon, 98 + 100 = 198 without it.
                GetPricesByTimePeriod(IsUseCoupon);
            }
        }

        #endregion


        /// <summary>
        /// 初始化
        /// </summary>
        public QHVipPurchaseBViewModel()
        {
            // Commands are wired once here. OnLoad, bound to LoadCommand, performs the event and
            // message setup.
            LoadCommand = new RelayCommand(OnLoad);
            CloseCommand = new RelayCommand(OnClose);
            LoginCommand = new RelayCommand(Login);
            AliPayCommand = new RelayCommand(OnAliPay);
            WechatCommand = new RelayCommand(OnWechat);
            PriceSelectionChangeCommand = new RelayCommand(PriceSelectionChange);
            ContactUsCommand = new RelayCommand(() =>
            {
                // Closes this dialog before opening the contact page.
                CloseAction?.Invoke();
                EasyPayHelper.GoToContactUs();
            });
        }
        /// <summary>
        /// 关闭action
        /// </summary>
        /// <param name="msg"></param>
        public void CloseQHVIPAction(string msg)
        {
            // Dispatcher.Invoke runs the close on the UI thread and blocks until it finishes. When
            // it is called from the UI thread already, as from QHSdkPing, it runs inline. Result
            // is set before CloseAction so the dialog reads true.
            Application.Current.Dispatcher.Invoke(() =>
            {
                CancelEventRegistration();
                Result = true;
                CloseAction?.Invoke();
            });
        }

        /// <summary>
        /// 加载
        /// </summary>
        public void OnLoad()
        {

            //新版VIP页面访问打点
            EasyPayHelper.SendBDSemDelegate?.Invoke(BDConvertType.VIPVisit, "");
            EasyPayHelper.SendCustomDataDelegate?.Invoke("录屏-进入VIP", "VIP访问");
            //VIP页面可展开样式记录最近一天的展开时间
            if (string.IsNullOrEmpty(UserConfigureHelper.GetRegistryKeyValue("vippage_lasttime")?.ToString()))
            {
                // The first visit stores the current time. Later visits replace it only when the
                // stored time is more than a day old; for example, a stored 09:00 is kept until
                // 09:00 the next day.
                UserConfigureHelper.SetRegistryKey("vippage_lasttime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            else
            {
                // If the stored text does not parse, TryParse returns false and the old value is
                // left in the registry.
                if (DateTime.TryParse(UserConfigureHelper.GetRegistryKeyValue("vippage_lasttime")?.ToString(), out DateTime lasttime) && lasttime.AddDays(1) < DateTime.Now)
                {
                    UserConfigureHelper.SetRegistryKey("vippage_lasttime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                }
            }
            // The timer and event hookups come first. GetPricesByTimePeriod then builds the
            // products and selects one. Only after that does assigning UserLoginStatus request a
            // QR code, so PriceResult and SelectedPurchaseItem are already filled when the request
            // is made.
            GetLoginMessage();
            CountdownHelper.StartTimer();
            // CountdownTask updates CountDownTimeSpan on each tick. CancelEventRegistration
            // detaches this handler when the dialog closes.
            CountdownHelper.CountdownTask += CountdownHelper_CountdownTask;
            EasyPayHelper.LoginStatusChanged += DefaultAccount_CurrentLoginStatusChanged;
            GetPricesByTimePeriod(IsUseCoupon);
            // LenvoLogin carries a login status string; CloseSaveVideoLimit and CloseQHVIP both
            // close the dialog with Result true.
            Messenger.Default.Register<string>(this, "LenvoLogin", LenvoLoginAction);
            Messenger.Default.Register<string>(this, "CloseSaveVideoLimit", CloseSaveVideoLimitAction);
            Messenger.Default.Register<string>(this, "CloseQHVIP", CloseQHVIPAction);

            // Assigning UserLoginStatus runs its setter, which requests a QR code. With no user,
            // GeneratedQRCode only shows the login view.
            UserLoginStatus = PaymentConfig.NPUser != null ? LoginStatus.Suc : LoginStatus.NoLogin;
            IsDispalyLoginView = PaymentConfig.NPUser == null;
        }
        /// <summary>
        /// 关闭限制dialog会员
        /// </summary>
        /// <param name="msg"></param>
        private void CloseSaveVideoLimitAction(string msg)
        {
            // Same close sequence as CloseQHVIPAction: detach the countdown handler, set Result to
            // true, then close on the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                CancelEventRegistration();
                Result = true;
                CloseAction?.Invoke();
            });
        }
        /// <summary>
        /// lenovo
        /// </summary>
        /// <param name="statue"></param>
        public void LenvoLoginAction(string statue)
        {
            //判断是否是登录成功状态
            if ("1".Equals(statue))
            {
                //线程切换
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    // Reached only for the status "1"; any other string is ignored. This runs on
                    // the UI thread through DispatcherHelper. Hiding the login view and setting
                    // UserLoginStatus to Suc triggers a QR code for the signed-in user.
                    IsDispalyLoginView = false;
                    UserName = PaymentConfig.NPUser?.realUserId;
                    UserLoginStatus = LoginStatus.Suc;
                    // A user who is already VIP has nothing to buy, so the dialog closes with
                    // Result true.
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
        /// 从网上获取优惠折扣价格和普通价格
        /// </summary>
        /// <returns></returns>
        private async void GetPricesByTimePeriod(bool isUseCoupon)
        {
            // The product fetch inside GeneratePrivilege returns its response directly, so this
            // call blocks until Utils.GetTorlaVexProductInfos returns.
            GeneratePrivilege();
        }

        /// <summary>
        /// 登录
        /// </summary>
        public async void Login()
        {
            // The checks below read PaymentConfig.NPUser as it is when this call returns. A VIP
            // user closes the dialog, any other logged-in user gets a WeChat QR code, and with no
            // user the page is left as it was.
            EasyPayHelper.ShowPersonalCenterWindow(true, Application.Current.MainWindow);
            if (PaymentConfig.NPUser != null && PaymentConfig.NPUser.isVip)
            {
                CancelEventRegistration();
                Result = true;
                CloseAction?.Invoke();
            }
            else
            {
                if (PaymentConfig.NPUser != null)
                    GeneratedQRCode(LoginType.Wechat);
            }
        }
        /// <summary>
        /// 倒计时
        /// </summary>
        /// <param name="obj"></param>
        private void CountdownHelper_CountdownTask(TimeSpan obj)
        {
            // Mirrors the helper's remaining time into the bound property.
            CountDownTimeSpan = obj;
        }

        /// <summary>
        /// 获取会员权益消息
        /// </summary>
        /// <param name="obj"></param>
        private void DefaultAccount_CurrentPrivilegeStatusChanged(PrivilegeStatus obj)
        {
            GetPrivilegeMessage();
        }

        /// <summary>
        /// 登录状态改变
        /// </summary>
        private void DefaultAccount_CurrentLoginStatusChanged()
        {
            GetLoginMessage();
        }

        /// <summary>
        /// 获取登录消息
        /// </summary>
        public void GetLoginMessage()
        {
        }

        /// <summary>
        /// 获取权限信息
        /// </summary>
        public void GetPrivilegeMessage()
        {
        }


        #region CreateProducts
        /// <summary>
        /// 获取商品信息
        /// </summary>
        public void GeneratePrivilege()
        {
            // Cleared first so GeneratedQRCode cannot use a stale response during the rebuild. If
            // the request fails or has no data, PriceResult stays null and the old PurchaseItems
            // are left as they were.
            PriceResult = null;
            var priceResult = Utils.GetTorlaVexProductInfos(false);
            if (priceResult != null && priceResult.data != null)
            {
                PriceResult = priceResult;
                RaisePropertyChanged(nameof(IsShowDiscount));
                RaisePropertyChanged(nameof(IsShowDiscountNative));
                RaisePropertyChanged(nameof(IsShowDiscountMicrosoft));
                PurchaseItems.Clear();
                //获取优惠价格
                priceResult.data = priceResult.data.OrderByDescending(d => d.buyCount).ToList();
                foreach (var item in priceResult.data)
                {
                    // Only buyCount values 12, 13 and 3 become items. Each case overwrites
                    // item.price with a fixed amount, which replaces the server price both here
                    // and in PriceResult.data.
                    switch (item.buyCount)
                    {

                        case 12:
                            {
                                // Describe spreads the yearly price over 360 days and rounds the
                                // result to two places.
                                item.price = 90;
                                PurchaseItems.Add(new PurchaseItem
                                {
                                    Price = $"¥{item.price.ToString()}",
                                    RealPrice = $"{item.price.ToString()}",
                                    Name = $"年度",
                                    StoreID = item.functionId,
                                    VIPType = item.buyCount,
                                    Describe = $"折合: ￥{Math.Round(item.price / 360,2)}元/天",
                                    OriginalPrice = $"￥{90}",
                                    Subject = item.subject,
                                    DisplayPrice = $"¥{item.price.ToString()}",
                                    TagText = $"立减{30}"
                                });

                            }
                            break;

                        case 13:
                            // With the coupon, the permanent plan is priced at 98 and gets the tag
                            // and DisplayPrice. Without it, Price and RealPrice become 98 + 100 =
                            // 198.
                            item.price = 98;
                            if (IsUseCoupon)
                            {

                                PurchaseItems.Add(new PurchaseItem
                                {
                                    Price = $"¥{item.price.ToString()}",
                                    RealPrice = $"{item.price.ToString()}",
                                    Name = $"永久",
                                    StoreID = item.functionId,
                                    Subject = item.subject,
                                    VIPType = item.buyCount,
                                    Describe = $"折合: ￥0.01元/天",
                                    OriginalPrice = IsUseCoupon ? "￥198" : "",
                                    IsShowTag = true,
                                    TagText = $"立减{100}",
                                    DisplayPrice = $"¥{item.price.ToString()}",
                                });

                            }
                            else
                            {
                                PurchaseItems.Add(new PurchaseItem
                                {
                                    Price = $"¥{(item.price + 100).ToString()}",
                                    RealPrice = $"{(item.price + 100).ToString()}",
                                    Name = $"永久",
                                    Subject = item.subject,
                                    StoreID = item.functionId,
                                    VIPType = item.buyCount,
                                    Describe = $"折合: ￥0.01元/天",
                                    OriginalPrice = IsUseCoupon ? "￥198" : "",
                                    TagText = $"立减{100}",
                                });
                            }
                            break;

                        case 3:
                            // The quarter plan spreads its price over 90 days for the per-day
                            // figure and carries no tag text.
                            item.price = 45;
                            PurchaseItems.Add(new PurchaseItem
                            {
                                Price = $"¥{item.price.ToString()}",
                                RealPrice = $"{item.price.ToString()}",
                                Name = $"季度",
                                Subject = item.subject,

                                StoreID = item.functionId,
                                VIPType = item.buyCount,
                                Describe = $"折合: ￥{Math.Round(item.price/90 ,2)}元/天",
                                OriginalPrice = $"￥{45}",
                                DisplayPrice = $"¥{item.price.ToString()}",
                                TagText = ""
                            });
                            break;
                        default:
                            break;
                    }

                }

                //获取价格最高的套餐，变成推荐
                var recommendItem = PurchaseItems?.OrderByDescending(x => x.VIPType).FirstOrDefault();
                // The item with the highest VIPType, the permanent plan 13 when present, is marked
                // recommended. Its DisplayPrice is parsed after removing the ¥ sign, for example
                // "¥98" → 98 → "¥98", and a successful parse sets PriceDiscountCoupon to 100.
                if (recommendItem != null)
                {
                    recommendItem.IsRecommand = true;
                    if (double.TryParse(recommendItem.DisplayPrice.Replace("¥", ""), out double money))//money
                    {
                        recommendItem.DisplayPrice = $"¥{money}";
                        PriceDiscountCoupon = 100;
                    }
                }
                // The recommended item is also the initial selection, so the first QR code is for
                // the longest plan.
                SelectedPurchaseItem = PurchaseItems?.OrderByDescending(x => x.VIPType).FirstOrDefault();
                // Requests a code for the new selection. This runs on every rebuild, including
                // each coupon toggle.
                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal)
                {
                    GeneratedQRCode(LoginType.LenovoLY);
                }
                else
                {
                    GeneratedQRCode(LoginType.Wechat);
                }
            }
        }
        #endregion


        /// <summary>
        /// 关闭
        /// </summary>
        public async void OnClose()
        {
            // The dialog is closed before the countdown handler is detached and before the
            // retention dialog opens. Result is not set here, so it stays false unless an earlier
            // path set it.
            CloseAction?.Invoke();
            CancelEventRegistration();
            // The retention offer appears only when products were loaded. It receives the same
            // PriceResult and marks both its entry location and source as the retention entry
            // point.
            if (PurchaseItems.Count > 0)
            {
                await Dialog.Show(new QHRetainBTestView(), "MainWindow").Initialize<QHRetainBTestViewModel>(x =>
                {
                    x.EnterVipViewLocation = "挽留";
                    x.PriceResult = PriceResult;
                    x.Source = "挽留";
                }).GetResultAsync<bool>();
            }
        }


        /// <summary>
        /// 套餐选择改变
        /// </summary>
        public void PriceSelectionChange()
        {
            // Requests a code for the new selection, reusing a cached one when both StoreID and
            // Price match.
            if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal)
            {
                GeneratedQRCode(LoginType.LenovoLY);
            }
            else
            {
                GeneratedQRCode(LoginType.Wechat);
            }
            if (SelectedPurchaseItem != null)
            {
                // Only the permanent plan changes the coupon figure; other plans keep whatever
                // value was last set.
                if (SelectedPurchaseItem.VIPType == 13)
                {
                    PriceDiscountCoupon = 100;
                }
            }
        }

        /// <summary>
        /// 支付宝支付
        /// </summary>

        public void OnAliPay()
        {
            // On the LenovoIntermodal platform, both payment buttons produce the same LenovoLY
            // request.
            if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal)
            {
                GeneratedQRCode(LoginType.LenovoLY);
            }
            else
            {
                GeneratedQRCode(LoginType.Alipay);
            }
        }

        /// <summary>
        /// 微信支付
        /// </summary>

        public void OnWechat()
        {
            if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal)
            {
                GeneratedQRCode(LoginType.LenovoLY);
            }
            else
            {
                GeneratedQRCode(LoginType.Wechat);
            }
        }

        /// <summary>
        /// 创建二维码
        /// </summary>
        /// <param name="loginType"></param>

        private async void GeneratedQRCode(LoginType loginType)
        {
            if (PaymentConfig.NPUser != null)
            {
                // Requires both a product response and a selection. Otherwise a logged-in user's
                // call does nothing, and the progress bar and QR code are left untouched.
                if (PriceResult != null && SelectedPurchaseItem != null)
                {
                    IsDispalyLoginView = false;
                    // Stores the enum name as the channel, for example "Wechat" or "Alipay".
                    PayChannel = $"{loginType.ToString()}";
                    IsShowProgressBar = true;
                    // The shared cache is keyed on StoreID plus the displayed Price string, so the
                    // permanent plan at "¥98" and at "¥198" gets separate orders. A hit reuses the
                    // stored SuccessMessage as QR content, with no new request and without
                    // re-arming QHSdkPing.
                    var origin = EasyPayHelper.QRCodes.FirstOrDefault(x => x.PurchaseItem?.StoreID == SelectedPurchaseItem.StoreID && x.PurchaseItem.Price == SelectedPurchaseItem.Price);
                    if (origin != null)
                    {
                        if (loginType == LoginType.LenovoLY)
                        {
                            QRCode = QRCodeHelper.Code(origin.PayResult.SuccessMessage);
                        }
                        else
                        {
                            QRCode = QRCodeHelper.Code(origin.PayResult.SuccessMessage);
                        }
                    }
                    else
                    {
                        var model = PriceResult.data.FirstOrDefault(v => v.functionId == SelectedPurchaseItem.StoreID);
                        // The selection is captured before the await so the cache entry records
                        // the item the order was created for, even if the user picks another plan
                        // in the meantime.
                        PurchaseItem item = SelectedPurchaseItem;
                        PayResult res;
                        //整合分支代码
                        if (PaymentConfig.ServicesPlatform == PayServicesPlatform.QihuIntermodal)
                        {
                            res = await EasyPayHelper.GetQiHuModelCode(SelectedPurchaseItem);
                        }
                        else
                        {
                            res = await EasyPayHelper.GetLevenModelCode(SelectedPurchaseItem);
                        }
                        // Only successful results are cached and displayed. On failure the
                        // previous QR code stays and only the progress bar is cleared.
                        if (res != null && res.IsSuccess)
                        {
                            EasyPayHelper.QRCodes.Add(new QRCodeModel { CurrentLoginType = loginType, PayResult = res, PurchaseItem = item, CreatTime = DateTime.Now });
                            QRCode = QRCodeHelper.Code(res.SuccessMessage);
                            // Arms the payment-success watcher for this new order.
                            QHSdkPing();
                        }
                    }
                    // Runs after either branch, so the progress bar clears on cache hits,
                    // successes and failures alike.
                    IsShowProgressBar = false;
                }
            }
            else
            {
                // Without a logged-in user nothing is requested, and the login view is shown
                // instead.
                IsShowProgressBar = false;
                IsDispalyLoginView = true;
            }
        }
        private void QHSdkPing()
        {
            // Removing the handler before adding it keeps the SDK event from holding it twice when
            // several codes are generated. PaySuccessAction is replaced on each call, so only the
            // latest closure is used.
            Sdk360PayHelper.PayStatusChanged -= _360SDKTool.Sdk360PayHelper_PayStatusChanged;
            _360SDKTool.PaySuccessAction = (e) =>
            {
                Task.Run(async () =>
                {
                    // Checks the VIP state every 2 seconds for at most 5 minutes, about 150
                    // checks, stopping early once the user is VIP or logged out. It runs on a pool
                    // thread so the UI stays responsive.
                    DateTime date1 = DateTime.Now;
                    DateTime date2 = date1.AddMinutes(5);
                    while (PaymentConfig.NPUser != null && PaymentConfig.NPUser.isVip == false && DateTime.Now < date2)
                    {
                        //核验
                        EasyPayHelper.CheckTorlaVexVipState();
                        await Task.Delay(2000);
                    }
                    // The result check and the close run back on the UI thread. The order is
                    // reported only when the user is VIP, the order id is non-empty, and a cached
                    // QR entry with that PurchaseOrder exists and is not yet reported. IsReported
                    // prevents a second report of the same order.
                    await Application.Current.Dispatcher.Invoke(async () =>
                    {
                        if (PaymentConfig.NPUser != null && PaymentConfig.NPUser.isVip && !string.IsNullOrEmpty(e.OrderContext.OrderRequest.OrderId))
                        {
                            var origin = EasyPayHelper.QRCodes.FirstOrDefault(x => x.PayResult.PurchaseOrder == e.OrderContext.OrderRequest.OrderId);
                            if (origin?.IsReported == false)
                            {
                                // CannotSendPurchase is set before ReportPurchase is invoked. The
                                // plan's VIPType, for example 13, goes first and the order amount
                                // is cast to int.
                                EasyPayHelper.CannotSendPurchase = true;
                                EasyPayHelper.ReportPurchase?.Invoke((int)origin.PurchaseItem.VIPType.Value, (int)e.OrderContext.OrderRequest.Amount, "CNY", "QH360LY", e.OrderContext.OrderRequest.OrderId, true, true);
                                origin.IsReported = true;
                            }
                            // Once the user is VIP and the order id is non-empty, the dialog
                            // closes even if no cached entry matched the order.
                            CloseQHVIPAction("");
                        }
                    });
                });
            };
            Sdk360PayHelper.PayStatusChanged += _360SDKTool.Sdk360PayHelper_PayStatusChanged;
        }

        /// <summary>
        /// 取消事件注册
        /// </summary>
        private void CancelEventRegistration()
        {
            // Detaches the countdown handler. Every close path calls this so the shared
            // CountdownHelper no longer updates a closed dialog.
            CountdownHelper.CountdownTask -= CountdownHelper_CountdownTask;
        }

    }
}
