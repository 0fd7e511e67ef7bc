/*
 * Drives a payment dialog that offers a single VIP purchase and shows a payment QR code for it.
 * When LoadCommand runs, it subscribes to the shared countdown timer and to two messenger
 * channels. It then builds one PurchaseItem from PriceResult according to
 * EasyPayHelper.ABEvritraNewVip, fills in the price breakdown properties, and asks for a QR code.
 * QR codes are cached in the shared EasyPayHelper.QRCodes list, so the same product and price
 * reuse an earlier payment result. Each close path unhooks the countdown handler, sets Result to
 * true and calls CloseAction. PriceResult and CloseAction must be assigned before loading.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ScreenRecorderPlus.EasyPay;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ScreenRecorderPlus.EasyPay.ViewModels
{
    /// <summary>
    /// The dialog host reads Result through IDialogResultable&lt;bool&gt;; every close path in this
    /// class sets it to true before invoking CloseAction.
    /// </summary>
    public class RetainBTestViewModel : ViewModelBase, HandyControl.Tools.Extension.IDialogResultable<bool>
    {


        /// <summary>
        /// Product list from the price service; if it or its data is null when loading,
        /// SelectedPurchaseItem stays null and no QR code is requested.
        /// </summary>
        public TorlaVexProductResponse PriceResult;
        public string Source { get; set; }
        public bool Result { get; set; }
        public Action CloseAction { get; set; }

        /// <summary>
        /// 当前进入VIP页面的位置
        /// </summary>
        public string EnterVipViewLocation { get; set; }

        /// <summary>
        /// 用户登录成功状态
        /// </summary>
        public LoginStatus UserLoginStatus { get; set; }

        private PurchaseItem selectedPurchaseItem;
        public PurchaseItem SelectedPurchaseItem
        {
            get { return selectedPurchaseItem; }
            set
            {
                Set(ref selectedPurchaseItem, value);
            }
        }

        private TimeSpan countDownTimeSpan;
        public TimeSpan CountDownTimeSpan
        {
            get { return countDownTimeSpan; }
            set { Set(ref countDownTimeSpan, value); }
        }


        private double _limitCoupon;
        /// <summary>
        /// 立减显示（接收当前选中的价格显示）
        /// </summary>
        public double LimitCoupon
        {
            get { return _limitCoupon; }
            set
            {
                Set(ref _limitCoupon, value);
            }
        }

        private double _anotherCoupon;
        /// <summary>
        /// VIP优惠显示（价格显示）
        /// </summary>
        public double AnotherCoupon
        {
            get { return _anotherCoupon; }
            set
            {
                Set(ref _anotherCoupon, value);
            }
        }

        private string _expressionFront;
        /// <summary>
        /// 价目前部分-【原价-立减 = 现价】
        /// </summary>
        public string ExpressionFront
        {
            get { return _expressionFront; }
            set
            {
                Set(ref _expressionFront, value);
            }
        }

        private string _expressionDesc;
        /// <summary>
        /// 价目后部分
        /// </summary>
        public string ExpressionDesc
        {
            get { return _expressionDesc; }
            set
            {
                Set(ref _expressionDesc, value);
            }
        }

        private double _lastPrice;
        /// <summary>
        /// 二维码上显示的价格
        /// </summary>
        public double LastPrice
        {
            get { return _lastPrice; }
            set
            {
                Set(ref _lastPrice, value);
            }
        }

        private bool isDispalyLoginView;
        public bool IsDispalyLoginView
        {
            get { return isDispalyLoginView; }
            set
            {
                Set(ref isDispalyLoginView, value);
            }
        }
        private string _vipTitle;


        /// <summary>
        /// vip标题
        /// </summary>
        public string VipTitle
        {
            get { return _vipTitle; }
            set
            {
                Set(ref _vipTitle, value);
            }
        }

        private bool isAliPay;
        public bool IsAliPay
        {
            get { return isAliPay; }
            set
            {
                Set(ref isAliPay, value);
            }
        }

        /// <summary>
        /// WeChat starts selected; IsAliPay starts false.
        /// </summary>
        private bool isWechatPay = true;
        public bool IsWechatPay
        {
            get { return isWechatPay; }
            set
            {
                Set(ref isWechatPay, value);
            }
        }

        /// <summary>
        /// Written by GeneratedQRCode from the LoginType name.
        /// </summary>
        public string PayChannel { get; set; }

        private BitmapImage qRCode;
        public BitmapImage QRCode
        {
            get { return qRCode; }
            set
            {
                Set(ref qRCode, value);
            }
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


        #region  ICommand

        public RelayCommand OnCloseCommand { get; set; }
        public RelayCommand LoadCommand { get; set; }
        public RelayCommand LoginCommand { get; set; }
        public RelayCommand AliPayCommand { get; set; }
        public RelayCommand WechatCommand { get; set; }

        #endregion
        #region ctor

        private string source = "直接购买";

        public RetainBTestViewModel()
        {
            LoadCommand = new RelayCommand(OnLoaded);

            OnCloseCommand = new RelayCommand(OnClose);
            LoginCommand = new RelayCommand(Login);
            AliPayCommand = new RelayCommand(OnAliPay);
            WechatCommand = new RelayCommand(OnWechat);
        }

        #endregion

        #region OnLoaded

        /// <summary>
        /// Order matters: SelectedPurchaseItem must be set before PriceSelectionChange, which
        /// returns without a QR code when the item is null. Login status is taken from whether
        /// PaymentConfig.NPUser exists at load time.
        /// </summary>
        private async void OnLoaded()
        {
            CountdownHelper.StartTimer();
            CountdownHelper.CountdownTask += CountdownHelper_CountdownTask;     //计时功能

            // Messages sent on the "LenvoLogin" token carry a status string to
            // BritelinLoginAction; "CloseSaveVideoLimit" messages close the dialog.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<string>
              (this, "LenvoLogin", BritelinLoginAction);

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<string>
               (this, "CloseSaveVideoLimit", CloseSaveVideoLimitAction);

            this.UserLoginStatus = PaymentConfig.NPUser != null ? LoginStatus.Suc : LoginStatus.Doing;

            SelectedPurchaseItem = CreatePurchaseItem();

            PriceSelectionChange();
        }


        /// <summary>
        /// Acts only when the status is "1", and marshals to the UI thread because the message may
        /// arrive on another thread. It hides the login view and regenerates the QR code. If the
        /// signed-in user is already VIP, it closes the dialog with Result true instead of asking
        /// for payment.
        /// </summary>
        public void BritelinLoginAction(string statue)
        {
            if ("1".Equals(statue))
            {
                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    this.IsDispalyLoginView = false;
                    this.UserLoginStatus = LoginStatus.Suc;
                    PriceSelectionChange();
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
        /// Dispatcher.Invoke runs synchronously on the UI thread; the message content is ignored,
        /// so any message on this token closes the dialog.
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
        /// 价目前部分-【原价-立减 = 现价】
        /// </summary>
        public PurchaseItem CreatePurchaseItem()
        {
            // Builds the offer in two steps. First it picks a product: in the "b" group, the
            // three-month product (buyCount 3) with fixed display prices; otherwise the lifetime
            // product (buyCount 13). Then it derives the displayed arithmetic from OriginalPrice
            // and DisCoupn. If no matching product exists, it returns null and none of the price
            // properties change.
            PurchaseItem purchaseItem = null;
            if (PriceResult != null && PriceResult.data != null)
            {


                if (EasyPayHelper.ABEvritraNewVip == "b")
                {
                    // Only the first product with buyCount 3 is used; StoreID and VIPType come
                    // from the server, while all prices are literals.
                    TorlaVexProductInfo torlaVexProduct = PriceResult.data.FirstOrDefault(t => t.buyCount == 3);
                    if (torlaVexProduct != null)
                    {
                        purchaseItem = new PurchaseItem
                        {
                            Price = "¥28",
                            DisplayPrice = "¥48",
                            RealPrice =string.Format("{0}",28),
                            Name = "三个月",
                            StoreID = torlaVexProduct.functionId,
                            VIPType = torlaVexProduct.buyCount,
                            IsRecommand = true,
                            OriginalPrice = "¥68",
                            DisCoupn = "¥20"
                        };
                    }
                }
                else
                {
                    // The loop does not stop at a match, so if several products have buyCount 13,
                    // the last one becomes the item.
                    foreach (TorlaVexProductInfo torlaVexProduct in PriceResult.data)
                    {
                        if (torlaVexProduct != null && torlaVexProduct.buyCount == 13)
                        {
                            // This assignment changes the product object inside PriceResult.data
                            // itself, so later readers of that list see 68.
                            torlaVexProduct.price = 68;  // 直接写死了
                            var lifetimePrice = torlaVexProduct.price;
                            purchaseItem = new PurchaseItem
                            {
                                Price = "¥" + lifetimePrice.ToString(),
                                DisplayPrice = "¥" + lifetimePrice.ToString(),
                                RealPrice =lifetimePrice.ToString(),
                                Name = "永久",
                                StoreID = torlaVexProduct.functionId,
                                VIPType = torlaVexProduct.buyCount,
                                IsRecommand = true,
                                OriginalPrice = "¥198",
                                DisCoupn = "¥100"
                            };
                        }
                    }
                }


                if (purchaseItem != null)
                {
                    double discount = 0.0;
                    double originalPrice = 0.0;
                    // The "¥" prefix is stripped before parsing. Because of the short-circuit &&,
                    // OriginalPrice is parsed only when the discount parsed; if either parse
                    // fails, the item is returned with its literal prices and no breakdown.
                    var discountParsed = double.TryParse(purchaseItem.DisCoupn.Replace("¥", ""), out discount);      //立减
                    var originalPriceParsed = discountParsed && double.TryParse(purchaseItem.OriginalPrice.Replace("¥", ""), out originalPrice);     //原价
                    if (discountParsed && originalPriceParsed)
                    {
                        var isNewVip = EasyPayHelper.ABEvritraNewVip == "b";

                        //混排
                        this.LimitCoupon = discount;
                        // Worked totals: group "b" gives 68 - 20 - 20 = 28, matching its literal
                        // Price; other groups give 198 - 100 - 30 = 68, matching the fixed
                        // lifetime price.
                        this.AnotherCoupon = isNewVip ? 20 : 30;
                        // RealPrice is overwritten with the computed total, e.g. "28" or "68",
                        // replacing the value set when the item was created.
                        purchaseItem.RealPrice = string.Format("{0}",(originalPrice - this.LimitCoupon - this.AnotherCoupon));

                        // Produces text such as "198-100-30 = ¥", and LastPrice supplies the
                        // number shown after it.
                        this.ExpressionFront = $"{originalPrice}-{LimitCoupon}-{this.AnotherCoupon} = ¥";
                        this.LastPrice = originalPrice- this.LimitCoupon - this.AnotherCoupon;
                        this.ExpressionDesc = isNewVip ? "畅享三月" : "永不过期";
                        this.VipTitle = "订阅"+(isNewVip ? "季度" : "永久")+"VIP解锁全部功能";
                    }

                }
            }

            return purchaseItem;
        }


        #endregion

        #region Button Click: _closeWindow

        /// <summary>
        /// Close button path: stop countdown updates, report true, then let the owner close the
        /// window.
        /// </summary>
        private void OnClose()
        {
            CancelEventRegistration();
            Result = true;
            CloseAction?.Invoke();
        }
        #endregion

        #region Login

        /// <summary>
        /// After the personal center window is shown, PriceSelectionChange runs. If
        /// PaymentConfig.NPUser is still null at that point, GeneratedQRCode shows the login view
        /// again rather than a code.
        /// </summary>
        private async void Login()
        {
            EasyPayHelper.ShowPersonalCenterWindow(true, Application.Current.MainWindow);
            // Signed in now: the payment code instead of the login view.
            PriceSelectionChange();
        }

        #endregion

        #region 取消事件注册

        /// <summary>
        /// Removes only the countdown handler, so the timer no longer writes into this instance;
        /// each close path calls this before CloseAction.
        /// </summary>
        private void CancelEventRegistration()
        {
            CountdownHelper.CountdownTask -= CountdownHelper_CountdownTask;     //计时功能
        }

        #endregion

        #region  计时功能

        /// <summary>
        /// Receives the remaining time from CountdownHelper; assigning through the property raises
        /// change notification for the bound view.
        /// </summary>
        private void CountdownHelper_CountdownTask(TimeSpan obj)
        {
            CountDownTimeSpan = obj;
        }


        private void DefaultAccount_CurrentLoginStatusChanged(LoginStatus obj)
        {
            GetLoginMessage();
        }


        /// <summary>
        /// 获取登录信息
        /// </summary>
        public void GetLoginMessage()
        {
        }


        //价目选中改变事件
        private void PriceSelectionChange()
        {
            // The item is null when CreatePurchaseItem found no matching product, and then no code
            // is requested.
            if (SelectedPurchaseItem != null)
            {
                GeneratedQRCode(LoginType.EvritraLY);        //创建二维码
            }
        }

        /// <summary>
        /// AliPay and WeChat both request EvritraLY, so the chosen button does not change the code
        /// that is generated.
        /// </summary>
        public void OnAliPay()
        {
            GeneratedQRCode(LoginType.EvritraLY);
        }

        public void OnWechat()
        {
            GeneratedQRCode(LoginType.EvritraLY);
        }

        /// <summary>
        /// Requires a signed-in user; otherwise it shows the login view. When signed in, it first
        /// looks in the shared cache, and only on a cache miss does it await a new payment code.
        /// Because this is async void, exceptions from the awaited call are not returned to the
        /// caller.
        /// </summary>
        private async void GeneratedQRCode(LoginType loginType)
        {
            if (ScreenRecorderPlus.EasyPay.Configs.PaymentConfig.NPUser != null)
            {
                if (PriceResult == null || SelectedPurchaseItem == null)
                {
                    return;
                }
                IsDispalyLoginView = false;
                PayChannel = loginType.ToString();
                IsShowProgressBar = true;

                // Cache key is StoreID plus Price, so the "b" and lifetime offers never share an
                // entry even though both come from the same list.
                QRCodeModel qRCodeModel = EasyPayHelper.QRCodes.FirstOrDefault(x => x.PurchaseItem?.StoreID == SelectedPurchaseItem.StoreID&&x.PurchaseItem.Price== SelectedPurchaseItem.Price);
                if (qRCodeModel != null)
                {
                    // Both branches render the same SuccessMessage, so a cached entry gives the
                    // same image whatever loginType is.
                    if (loginType == LoginType.EvritraLY)
                    {
                        QRCode = Classes.QRCodeHelper.Code(qRCodeModel.PayResult.SuccessMessage);
                    }
                    else
                    {
                        QRCode = Classes.QRCodeHelper.Code(qRCodeModel.PayResult.SuccessMessage);
                    }
                }
                else
                {
                    var function = PriceResult.data.FirstOrDefault(v => v.functionId == SelectedPurchaseItem.StoreID);
                    // The item is captured before the await so that the cache entry stays tied to
                    // the item that was requested, even if SelectedPurchaseItem changes while
                    // waiting.
                    PurchaseItem item = SelectedPurchaseItem;
                    var result = await EasyPayHelper.GetLevenModelCode(SelectedPurchaseItem);
                    if (result != null && result.IsSuccess)
                    {
                        // Only successful results are cached; a failed or null result leaves the
                        // previous QRCode in place and will be retried on the next call.
                        EasyPayHelper.QRCodes.Add(new QRCodeModel() { CurrentLoginType = loginType, PayResult = result, PurchaseItem = item, CreatTime = DateTime.Now });
                        QRCode = Classes.QRCodeHelper.Code(result.SuccessMessage);
                    }
                }
                // Reached after both a cache hit and a network call, whether or not the call
                // succeeded, so the progress bar is always cleared.
                IsShowProgressBar = false;
            }
            else
            {
                // No signed-in user: no request is made, and the view switches to login until
                // BritelinLoginAction or Login triggers a retry.
                IsShowProgressBar = false;
                IsDispalyLoginView = true;
            }
        }
        #endregion
    }

}
