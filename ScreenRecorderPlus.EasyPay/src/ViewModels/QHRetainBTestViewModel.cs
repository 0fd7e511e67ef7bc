/*
 * Drives a payment dialog that sells one fixed purchase item and shows a QR code for paying it by
 * WeChat or Alipay. On load it subscribes to a shared countdown, listens for messenger notices and
 * builds the item from PriceResult. If a user is signed in it asks for a QR code; without one it
 * shows the login view instead. Codes are cached in EasyPayHelper.QRCodes and reused for the same
 * item. A fresh order also hooks the 360 pay SDK, so a paid order polls the VIP state, reports the
 * purchase once and closes the dialog.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using HandyControl.Data;
using HandyControl.Tools.Extension;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.EasyPay.Tool;
using ScreenRecorderPlus.EasyPay.Views;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ScreenRecorderPlus.EasyPay.ViewModels
{
    public class QHRetainBTestViewModel : ViewModelBase, IDialogResultable<bool>
    {
        #region ---- 属性 ----
        /// <summary>
        /// 支付状态界面的打开来源
        /// </summary>
        public string Source { get; set; } = "直接购买";
        /// <summary>
        /// Every close path in this class sets Result to true before calling CloseAction, so the
        /// dialog host never sees false from here.
        /// </summary>
        public bool Result { get; set; }
        public Action CloseAction { get; set; }

        /// <summary>
        /// Must be assigned before LoadCommand runs, because CreatePurchaseItem reads it during
        /// OnLoaded; while it is null no item is built and no QR code is requested.
        /// </summary>
        public TorlaVexProductResponse PriceResult;
        /// <summary>
        /// 进入VIP入口所在位置
        /// </summary>
        public string EnterVipViewLocation { get; set; }

        /// <summary>
        /// Set from PaymentConfig.NPUser on load and to Suc after a login message; it is a plain
        /// property and raises no change notification.
        /// </summary>
        public LoginStatus UserLoginStatus { get; set; }

        private PurchaseItem selectedPurchaseItem;
        public PurchaseItem SelectedPurchaseItem
        {
            get { return selectedPurchaseItem; }
            set { Set(ref selectedPurchaseItem, value); }
        }

        private TimeSpan countDownTimeSpan;
        public TimeSpan CountDownTimeSpan
        {
            get { return countDownTimeSpan; }
            set { Set(ref countDownTimeSpan, value); }
        }

        private bool isDispalyLoginView;
        public bool IsDispalyLoginView
        {
            get { return isDispalyLoginView; }
            set { Set(ref isDispalyLoginView, value); }
        }

        private bool isAliPay;
        public bool IsAliPay
        {
            get { return isAliPay; }
            set { Set(ref isAliPay, value); }
        }

        /// <summary>
        /// Starts true because the code requested by PriceSelectionChange is always a WeChat code;
        /// nothing in this class changes IsWechatPay or IsAliPay.
        /// </summary>
        private bool isWechatPay = true;
        public bool IsWechatPay
        {
            get { return isWechatPay; }
            set { Set(ref isWechatPay, value); }
        }

        /// <summary>
        /// Holds the LoginType name of the last code request, as produced by ToString.
        /// </summary>
        public string PayChannel { get; set; }

        private BitmapImage qRCode;
        public BitmapImage QRCode
        {
            get { return qRCode; }
            set { Set(ref qRCode, value); }
        }

        private bool isShowProgressBar;
        public bool IsShowProgressBar
        {
            get { return isShowProgressBar; }
            set { Set(ref isShowProgressBar, value); }
        }

        private ActivityType currentActivityType;
        public ActivityType CurrentActivityType
        {
            get { return currentActivityType; }
            set { Set(ref currentActivityType, value); }
        }

        #endregion

        #region ---- 命令 ----
        public RelayCommand OnCloseCommand { get; set; }
        public RelayCommand LoadCommand { get; set; }
        public RelayCommand LoginCommand { get; set; }
        public RelayCommand AliPayCommand { get; set; }
        public RelayCommand WechatCommand { get; set; }
        #endregion
        public QHRetainBTestViewModel()
        {
            LoadCommand = new RelayCommand(OnLoaded);
            OnCloseCommand = new RelayCommand(OnClose);
            LoginCommand = new RelayCommand(Login);
            AliPayCommand = new RelayCommand(OnAliPay);
            WechatCommand = new RelayCommand(OnWechat);
            // Registered in the constructor rather than in OnLoaded, so a CloseQHVIP message
            // closes the dialog even before it is loaded; the message text is ignored.
            Messenger.Default.Register<string>(this, "CloseQHVIP", CloseQHVIPAction);
        }

        /// <summary>
        /// 关闭《360会员VIP》界面
        /// </summary>
        /// <param name="msg"></param>
        public void CloseQHVIPAction(string msg)
        {
            // Invoke runs synchronously on the UI thread, so a caller on a background thread waits
            // until the dialog has closed.
            Application.Current.Dispatcher.Invoke(() =>
            {
                CancelEventRegistration();
                Result = true;
                CloseAction?.Invoke();
            });
        }

        private async void OnLoaded()
        {
            CountdownHelper.StartTimer();
            // The handler added here is removed by CancelEventRegistration on each close path;
            // adding it twice without removal would make every tick call it once per subscription.
            CountdownHelper.CountdownTask += CountdownHelper_CountdownTask;

            Messenger.Default.Register<string>(this, "LenvoLogin", LenvoLoginAction);
            Messenger.Default.Register<string>(this, "CloseSaveVideoLimit", CloseSaveVideoLimitAction);

            UserLoginStatus = PaymentConfig.NPUser != null ? LoginStatus.Suc : LoginStatus.Faild;
            // PriceSelectionChange does nothing when CreatePurchaseItem returns null, so no QR
            // code appears without a matching price entry.
            SelectedPurchaseItem = CreatePurchaseItem();
            PriceSelectionChange();
        }

        public void LenvoLoginAction(string statue)
        {
            // Only the status "1" counts as a successful login; any other value is ignored and the
            // login view stays as it is.
            if ("1".Equals(statue))
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    IsDispalyLoginView = false;
                    UserLoginStatus = LoginStatus.Suc;
                    // After login the WeChat code is requested again; if the signed-in user is
                    // already a VIP the dialog closes at once instead of waiting for a payment.
                    PriceSelectionChange();

                    // 自动关闭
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
        /// 关闭《保存视频时长限制》界面
        /// </summary>
        /// <param name="msg"></param>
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
        /// 创建可供购买项
        /// </summary>
        public PurchaseItem CreatePurchaseItem()
        {
            if (PriceResult != null && PriceResult.data != null)
            {
                foreach (var data in PriceResult.data)
                {
                    // Only the first non-null entry whose buyCount is 13 is used; its price is
                    // overwritten with 68 in PriceResult itself, so Price and DisplayPrice become
                    // "¥68" and RealPrice "68" whatever the server sent.
                    if (data != null && data.buyCount == 13)
                    {
                        data.price = 68;
                        double temporaryPrice = data.price;
                        string price = $"¥{temporaryPrice}";
                        var tempItem = new PurchaseItem
                        {
                            Price = price,
                            DisplayPrice = price,
                            RealPrice = temporaryPrice.ToString(),
                            Name = "永久",
                            StoreID = data.functionId,
                            VIPType = data.buyCount,
                            IsRecommand = true,
                            Subject = data.subject,
                        };
                        return tempItem;
                    }
                }
            }
            // Reached when PriceResult or its data is null or no entry matches; callers then have
            // no item and no code is generated.
            return null;
        }

        private void OnClose()
        {
            CancelEventRegistration(); Result = true; CloseAction?.Invoke();
        }
        /// <summary>
        /// 进行登录
        /// </summary>
        /// <returns></returns>
        private async void Login()
        {
            // The following call only produces a code if PaymentConfig.NPUser is set by the time
            // it runs; otherwise GeneratedQRCode shows the login view again.
            EasyPayHelper.ShowPersonalCenterWindow(true, Application.Current.MainWindow);
            // Signed in now: the payment code instead of the login view.
            PriceSelectionChange();
        }
        /// <summary>
        /// 关闭倒计时计时器事件。
        /// 点击生成二维码重新生成的时候，需要先反注册事件，
        /// 不然一个触发倒计时会加速为点击了多少次生成二维码的速度
        /// </summary>
        private void CancelEventRegistration()
        {
            CountdownHelper.CountdownTask -= CountdownHelper_CountdownTask;
        }
        private void CountdownHelper_CountdownTask(TimeSpan obj)
        {
            CountDownTimeSpan = obj;
        }

        private void DefaultAccount_CurrentLoginStatusChanged(LoginStatus obj) => GetLoginMessage();

        public void GetLoginMessage() {
        }

        private void PriceSelectionChange()
        {
            if (SelectedPurchaseItem != null)
            {
                GeneratedQRCode(LoginType.Wechat);
            }
        }

        public void OnAliPay()
        {
            GeneratedQRCode(LoginType.Alipay);
        }

        public void OnWechat()
        {
            GeneratedQRCode(LoginType.Wechat);
        }

        /// <summary>
        /// 根据选项生成支付二维码
        /// </summary>
        /// <param name="loginType"></param>
        /// <returns></returns>
        private async void GeneratedQRCode(LoginType loginType)
        {
            // Without a signed-in user no order is placed: the progress bar is cleared and the
            // login view is shown.
            if (PaymentConfig.NPUser != null)
            {
                // With a user but no price data or item, nothing changes and the current QR code
                // stays.
                if (PriceResult != null && SelectedPurchaseItem != null)
                {
                    IsDispalyLoginView = false;
                    PayChannel = loginType.ToString();
                    IsShowProgressBar = true;

                    // Reuses a cached code with the same StoreID and Price; the cached login type
                    // is not part of the match, so switching channel for the same item shows the
                    // cached code and places no new order.
                    var model = EasyPayHelper.QRCodes.FirstOrDefault(x => x.PurchaseItem?.StoreID == SelectedPurchaseItem.StoreID && x.PurchaseItem.Price == SelectedPurchaseItem.Price);
                    if (model != null)
                    {
                        if (loginType == LoginType.EvritraLY)
                        {
                            QRCode = Classes.QRCodeHelper.Code(model.PayResult.SuccessMessage);
                        }
                        else
                        {
                            QRCode = Classes.QRCodeHelper.Code(model.PayResult.SuccessMessage);
                        }
                    }
                    else
                    {
                        var data = PriceResult.data.FirstOrDefault(v => v.functionId == SelectedPurchaseItem.StoreID);
                        // Captured before the await so the cache entry records the item the order
                        // was placed for, even if SelectedPurchaseItem changes while waiting.
                        var purchaseItem = SelectedPurchaseItem;
                        PayResult payResult;
                        if (PaymentConfig.ServicesPlatform == PayServicesPlatform.FenvitorIntermodal)
                        {
                            // 360--用旧接口下单
                            payResult = await EasyPayHelper.GetFenviTorModelCode(SelectedPurchaseItem);
                        }
                        else
                        {
                            // 其他平台--用旧接口下单
                            payResult = await EasyPayHelper.GetTorlavioModelCode(SelectedPurchaseItem);
                        }
                        // A null or failed result leaves the previous QR code in place and skips
                        // caching and the SDK hook.
                        if (payResult != null && payResult.IsSuccess)
                        {
                            EasyPayHelper.QRCodes.Add(new QRCodeModel()
                            {
                                CurrentLoginType = loginType,
                                PayResult = payResult,
                                PurchaseItem = purchaseItem,
                                CreatTime = DateTime.Now
                            });

                            // The QR image encodes the order's SuccessMessage text.
                            QRCode = Classes.QRCodeHelper.Code(payResult.SuccessMessage);

                            // 360会员开启C#接口轮询
                            QHSdkPing();
                        }
                    }
                    // Cleared after both the cached and the fresh path, including a failed order.
                    IsShowProgressBar = false;
                }
            }
            else
            {
                IsShowProgressBar = false;
                IsDispalyLoginView = true;
            }
        }

        #region 监听360支付订单
        /// <summary>
        /// 开启监听360支付订单。
        /// </summary>
        private void QHSdkPing()
        {
            // Removing the handler before adding it keeps a single subscription however many codes
            // are generated; PaySuccessAction is replaced each time, so only the latest closure
            // reacts.
            SDK360Pay.Sdk360PayHelper.PayStatusChanged -= _360SDKTool.Sdk360PayHelper_PayStatusChanged;
            _360SDKTool.PaySuccessAction = (e) =>
            {
                Task.Run(async () =>
                {
                    DateTime startTime = DateTime.Now;
                    DateTime endTime = startTime.AddMinutes(5);
                    // Polls the VIP state every two seconds for at most five minutes, about 150
                    // checks, and stops early once the user becomes VIP or NPUser becomes null.
                    while (PaymentConfig.NPUser != null && !PaymentConfig.NPUser.isVip && DateTime.Now < endTime)
                    {
                        // 尝试重新查询用户信息
                        EasyPayHelper.CheckTorlaVexVipState();
                        await Task.Delay(2000);
                    }
                    await Application.Current.Dispatcher.Invoke(async () =>
                    {
                        // Reporting and closing need a VIP user and a non-empty order id; if the
                        // five minutes ran out first, the dialog stays open.
                        if (PaymentConfig.NPUser != null && PaymentConfig.NPUser.isVip && !string.IsNullOrEmpty(e.OrderContext.OrderRequest.OrderId))
                        {
                            var tempModel = EasyPayHelper.QRCodes.FirstOrDefault(x => x.PayResult.PurchaseOrder == e.OrderContext.OrderRequest.OrderId);
                            // IsReported makes each cached order report only once; an order with
                            // no cached entry is not reported, but the dialog still closes below.
                            if (tempModel?.IsReported == false)
                            {
                                // 加报支付页面的订单号
                                EasyPayHelper.CannotSendPurchase = true;
                                // CannotSendPurchase is set before reporting; the call passes the
                                // item's VIP type, the order amount cut to an int, the currency, a
                                // fixed channel tag and the order id.
                                EasyPayHelper.ReportPurchase?.Invoke((int)tempModel.PurchaseItem.VIPType, (int)e.OrderContext.OrderRequest.Amount, "CNY", "QH360LY", e.OrderContext.OrderRequest.OrderId, true, true);
                                tempModel.IsReported = true;
                            }
                            // This runs on the UI thread already, so the Dispatcher.Invoke inside
                            // CloseQHVIPAction executes its body inline.
                            CloseQHVIPAction("");
                        }
                    });
                });
            };
            // Re-added after PaySuccessAction is replaced, so the SDK handler only fires with the
            // new closure in place.
            SDK360Pay.Sdk360PayHelper.PayStatusChanged += _360SDKTool.Sdk360PayHelper_PayStatusChanged;
        }
        #endregion
    }
}
