/*
 * View model for a pay-per-use dialog. It lists one-time and renewal products, shows a payment QR
 * code for the chosen product and payment method, and closes with a result once the user is VIP or
 * holds remaining uses. Loaded runs CheckPromotionStatus, which closes at once for a VIP user or a
 * user with uses left. Otherwise it starts DoLoaded to fill VipProducts on the UI dispatcher and,
 * for a logged-in user, a loop that re-checks purchase state every two seconds. Choosing a product
 * or payment method goes through GenerateQR, WeChatClick or ALiClick, which build the QR on
 * background tasks and update the price texts. Every close path sets Result, calls the host's
 * CloseAction and cancels tokenSource, which is what ends the polling loop; PaymentConfig and
 * EasyPayHelper carry the user, the chosen payment method and the AB group between them.
 */
using GalaSoft.MvvmLight.Command;

using HandyControl.Tools.Extension;

using Newtonsoft.Json;

using ScreenRecorderPlus.Client.Classes;
using ScreenRecorderPlus.Client.Classes.ABTest;
using ScreenRecorderPlus.Client.Classes.NetPowHelp;
using ScreenRecorderPlus.EasyPay;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.EasyPay.ViewModels.TorlaVex;

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ScreenRecorderPlus.Client.ViewModels.Toast
{
    /// <summary>
    /// BuyOnceViewModel 是按次付费视图模型
    /// </summary>
    public class BuyOnceViewModel : GalaSoft.MvvmLight.ViewModelBase, IDialogResultable<bool>
    {
        /// <summary>
        /// Outcome reported through IDialogResultable: true when the user is VIP or holds paid uses
        /// at close, false when CloseClontrol finds neither.
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// Assigned by the hosting dialog and invoked without a null check on every close path, so
        /// it must be set before Loaded runs.
        /// </summary>
        public Action CloseAction { get; set; }

        /// <summary>
        /// Created lazily by DoLoaded. As an auto-property it raises no change notice by itself, so
        /// DoLoaded raises one after filling it.
        /// </summary>
        public ObservableCollection<TorlaVexVipProductItemViewModel> VipProducts { get; set; }

        /// <summary>
        /// Chooses between the WeChat and Alipay QR for non-renewal products. WeChatClick sets it
        /// and ALiClick clears it.
        /// </summary>
        public bool IsWeChatPay = true;
        /// <summary>
        /// Handle of the polling loop started in CheckPromotionStatus; the loop is stopped through
        /// tokenSource, not through this task.
        /// </summary>
        private Task CheckBuyStateTask { get; set; }
        /// <summary>
        /// Replaced with a new source each time polling starts; every close path cancels it, and
        /// the loop sees that at the top of its next pass.
        /// </summary>
        private CancellationTokenSource tokenSource { get; set; }
        private CancellationToken token { get; set; }

        private bool isRenewWeChatCheck;

        /// <summary>
        /// Bound to the WeChat renewal check box. Each place in this class that sets it also sets
        /// IsRenewALiChatCheck to the opposite value.
        /// </summary>
        public bool IsRenewWeChatCheck
        {
            get { return isRenewWeChatCheck; }
            set
            {
                isRenewWeChatCheck = value;
                RaisePropertyChanged("IsRenewWeChatCheck");
            }
        }

        private bool isRenewALiChatCheck;

        public bool IsRenewALiChatCheck
        {
            get { return isRenewALiChatCheck; }
            set
            {
                isRenewALiChatCheck = value;
                RaisePropertyChanged("IsRenewALiChatCheck");
            }
        }

        /// <summary>
        /// Starts as a QR code of a fixed web address; the QR helpers below replace it with a
        /// payment code once a product is selected.
        /// </summary>
        private ImageSource payQRImage = EasyPayHelper.BitmapToBitmapImage(EasyPayHelper.TransCode(@"https://www.recorder-app.example/cn/", 5, 10));
        private string realPrice;

        /// <summary>
        /// DoLoaded formats this from the product's numeric price, while GenerateQR copies the
        /// item's ready-made Price text.
        /// </summary>
        public string RealPrice
        {
            get { return realPrice; }
            set
            {
                realPrice = value;
                RaisePropertyChanged("RealPrice");
            }
        }
        private string orgPrice;

        /// <summary>
        /// DoLoaded fills this from the numeric price, and GenerateQR later overwrites it with the
        /// item's Price_average text.
        /// </summary>
        public string OrgPrice
        {
            get { return orgPrice; }
            set
            {
                orgPrice = value;
                RaisePropertyChanged("OrgPrice");
            }
        }
        public TorlaVexVipProductItemViewModel selectedProduct;

        /// <summary>
        /// Read from background threads by the polling loop and the QR tasks. Setting it only
        /// raises a notice; the QR is built by GenerateQR through PaymentItemChanged.
        /// </summary>
        public TorlaVexVipProductItemViewModel SelectedProduct
        {
            get { return selectedProduct; }
            set
            {
                selectedProduct = value;
                RaisePropertyChanged(() => SelectedProduct);
            }
        }

        private string tripTtitle;

        /// <summary>
        /// Headline text under the QR; DoLoaded and GenerateQR both rebuild it, together with
        /// SubTripTitle, from the selected product.
        /// </summary>
        public string TripTtitle
        {
            get { return tripTtitle; }
            set
            {
                tripTtitle = value;
                RaisePropertyChanged(() => TripTtitle);
            }
        }

        private string subTripTitle;

        public string SubTripTitle
        {
            get { return subTripTitle; }
            set
            {
                subTripTitle = value;
                RaisePropertyChanged(() => SubTripTitle);
            }
        }
        public ImageSource PayQRImage
        {
            get { return payQRImage; }
            set
            {
                payQRImage = value;
                RaisePropertyChanged(() => PayQRImage);
            }
        }

        private Visibility notLoggedOnMaskVisibility = Visibility.Collapsed;

        /// <summary>
        /// Collapsed until a check finds no logged-in user; CheckPromotionStatus and GenerateQR
        /// both set it from PaymentConfig.NPUser.
        /// </summary>
        public Visibility NotLoggedOnMaskVisibility
        {
            get { return notLoggedOnMaskVisibility; }
            set
            {
                notLoggedOnMaskVisibility = value;
                RaisePropertyChanged("NotLoggedOnMaskVisibility");
            }
        }
        Visibility tripVisibility;

        public Visibility TripVisibility
        {
            get { return tripVisibility; }
            set
            {
                tripVisibility = value;
                RaisePropertyChanged(() => TripVisibility);
            }
        }

        /// <summary>
        /// The H5 platform with ABEvritraLimit "b" gives 378, and any other value gives 268. Every
        /// other platform gives 378 whatever AbOnceTest holds.
        /// </summary>
        public float ControlHeight
        {
            // These layout properties have no setter, and nothing in this class raises a change
            // notice for them. The view therefore keeps the value computed when it first bound.
            get
            {
                //暂时不会实行ab测试，写了也没有用
                if (PaymentConfig.ServicesPlatform == EasyPay.Classes.TorlaVex.PayServicesPlatform.ThirdPartyPlatformH5)
                {
                    if ("b".Equals(EasyPayHelper.ABEvritraLimit))
                    {
                        return 0 + 370f + 8;
                    }
                    else
                    {
                        return 0 + 260f + 8;
                    }
                }
                else
                {
                    if ("b".Equals(EasyPayHelper.AbOnceTest))
                    {
                        return 0 + 370f + 8;
                    }
                    else
                    {
                        return 0 + 370f + 8;
                    }
                }
            }
        }
        /// <summary>
        /// The row is 110 high everywhere except on the H5 platform with ABEvritraLimit not "b".
        /// There the value 1 effectively hides it.
        /// </summary>
        public float RowHeight
        {
            get
            {
                //暂时不会实行ab测试，写了也没有用
                if (PaymentConfig.ServicesPlatform == EasyPay.Classes.TorlaVex.PayServicesPlatform.ThirdPartyPlatformH5)
                {
                    if ("b".Equals(EasyPayHelper.ABEvritraLimit))
                    {
                        return 0 + 108f + 2;
                    }
                    else
                    {
                        return 1f;
                    }
                }
                else
                {
                    if ("b".Equals(EasyPayHelper.AbOnceTest))
                    {
                        return 0 + 108f + 2;
                    }
                    else
                    {
                        return 0 + 108f + 2;
                    }
                }
            }
        }


        /// <summary>
        /// The platform test here is the reverse of the two properties above. The list is always
        /// visible on H5. It is hidden only on other platforms when ABEvritraLimit is not "b".
        /// </summary>
        public Visibility ListBoxVisib
        {
            get
            {
                //暂时不会实行ab测试，写了也没有用
                if (PaymentConfig.ServicesPlatform != EasyPay.Classes.TorlaVex.PayServicesPlatform.ThirdPartyPlatformH5)
                {
                    if ("b".Equals(EasyPayHelper.ABEvritraLimit))
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }
                }
                else
                {
                    if ("b".Equals(EasyPayHelper.AbOnceTest))
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Visible;
                    }
                }
            }
        }


        /// <summary>
        /// Commands bound by the view, each mapped to one public method below; PaymentItemChanged
        /// is the route by which a new product selection regenerates the QR.
        /// </summary>
        public RelayCommand CloseCommand { get; set; }
        public RelayCommand DoLoginCommand { get; set; }
        public RelayCommand LoadedMainCommand { get; set; }

        public RelayCommand WeChatChecked { get; set; }
        public RelayCommand ALiChecked { get; set; }
        public RelayCommand PaymentItemChanged { get; set; }
        public BuyOnceViewModel()
        {
            CloseCommand = new RelayCommand(CloseClontrol);
            DoLoginCommand = new RelayCommand(LocginAction);
            WeChatChecked = new RelayCommand(WeChatClick);
            ALiChecked = new RelayCommand(ALiClick);
            LoadedMainCommand = new RelayCommand(Loaded);
            this.PaymentItemChanged = new RelayCommand(GenerateQR);



            //每次弹出购买先重置查询时间和用户信息
            EasyPayHelper.PollingTimes = 3;//重置购买轮询时间
            // Cleared together with OnceOmitSend, so each new dialog starts from fresh
            // purchase-sending flags rather than those left by an earlier one.
            EasyPayHelper.CannotSendPurchase = false;
            EasyPayHelper.OnceOmitSend = false;
            //ab测试,c是续费，b是尝试
            if ("b".Equals(EasyPayHelper.AbOnceTest))
            {
                // Group b pre-checks Alipay renewal. Any other value, including null, pre-checks
                // WeChat renewal.
                this.IsRenewWeChatCheck = false;
                this.IsRenewALiChatCheck = true;
            }
            else
            {
                this.IsRenewWeChatCheck = true;
                this.IsRenewALiChatCheck = false;
            }


        }

        /// <summary>
        /// 加载事件
        /// </summary>
        public void Loaded()
        {
            // Any exception from CheckPromotionStatus is swallowed, such as a useNumber that fails
            // int.Parse or an unset CloseAction, and the dialog stays in whatever state it
            // reached.
            try
            {
                CheckPromotionStatus();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Decides whether the dialog is needed at all, then starts loading. A VIP user is closed
        /// first, then a user with a positive useNumber on any function closes with Result true.
        /// Products are loaded only after both checks fail. A logged-out user still gets the
        /// product list but no polling loop.
        /// </summary>
        public void CheckPromotionStatus()
        {
            if (EasyPayHelper.IsVip)
            {
                CloseClontrol();
                return;
            }
            if (PaymentConfig.NPUser == null)
            {
                NotLoggedOnMaskVisibility = Visibility.Visible;
            }
            else
            {
                NotLoggedOnMaskVisibility = Visibility.Collapsed;
                var functions = PaymentConfig.NPUser.functions;
                if (functions != null)
                {

                    foreach (var item in functions)
                    {
                        // Each entry's useNumber must parse as an int. The first entry above zero
                        // ends the dialog; for example, counts 0 then 2 close on the second entry.
                        if (int.Parse(item["useNumber"]) > 0)
                        {
                            Result = true;
                            CloseAction();
                            if (tokenSource != null)
                            {
                                tokenSource.Cancel();
                            }
                            return;
                        }


                    }
                }
            }
            // Initialize captures the dispatcher of the calling thread, so this call must happen
            // on the UI thread for DoLoaded and the polling loop to reach it.
            GalaSoft.MvvmLight.Threading.DispatcherHelper.Initialize();
            // DoLoaded runs on a pool task and hands its real work back to the UI thread.
            Task task = new Task(DoLoaded);
            task.Start();

            //开启查询
            if (PaymentConfig.NPUser != null)
            {
                tokenSource = new CancellationTokenSource();
                token = tokenSource.Token;
                // Each pass does nothing until a product is selected. It then snapshots the expiry
                // and function list, calls CheckTorlaVexBuyState, reads the user again and
                // compares. Cancellation is tested only at the top of a pass, so a pass in
                // progress still finishes.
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
                            if (CheckBuyStateTask != null)
                            {
                                if (SelectedProduct != null)
                                {
                                    // The values read before CheckTorlaVexBuyState are compared
                                    // with those read after it; if the user data did not change,
                                    // nothing closes.
                                    var TimeExpire = PaymentConfig.NPUser.timeExpire;
                                    var OldfunctionsVer = PaymentConfig.NPUser.functions;
                                    EasyPayHelper.CheckTorlaVexBuyState(SelectedProduct, true);
                                    var TimeExpireEnd = PaymentConfig.NPUser.timeExpire;
                                    if (EasyPayHelper.IsVip)
                                    {
                                        // Closes only when the user is VIP, the new expiry is
                                        // non-empty and it sorts after the old one. CompareTo here
                                        // is a culture-aware string comparison, not a date
                                        // comparison. CloseClontrol then sets Result to true
                                        // because IsVip holds.
                                        if (!string.IsNullOrEmpty(TimeExpireEnd) && TimeExpireEnd.CompareTo(TimeExpire) > 0)
                                        {
                                            //刷新视图
                                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                            {
                                                CloseClontrol();
                                            });
                                        }
                                    }
                                    else
                                    {
                                        var functions = PaymentConfig.NPUser.functions;
                                        // A change in the per-function use counts, as judged by
                                        // UserNumberChange, ends the dialog with Result true, as a
                                        // completed one-time purchase.
                                        if (EasyPayHelper.UserNumberChange(OldfunctionsVer, functions))
                                        {
                                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                            {
                                                //刷新视图
                                                Result = true;
                                                CloseAction();
                                                if (tokenSource != null)
                                                {
                                                    tokenSource.Cancel();
                                                }
                                            });
                                        }
                                        else if (PathUtils.GetFunctionOnces() > 0)
                                        {
                                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                            {
                                                //刷新视图
                                                Result = true;
                                                CloseAction();
                                                if (tokenSource != null)
                                                {
                                                    tokenSource.Cancel();
                                                }
                                            });
                                        }
                                    }
                                }
                            }
                        }
                        // The delay follows every pass, including passes skipped for lack of a
                        // selection, so the first real check comes as soon as a product is
                        // selected.
                        await Task.Delay(2000);
                    }
                });
                CheckBuyStateTask.Start();
            }
        }
        /// <summary>
        /// Builds the product list on the UI thread. A pool thread installs a dispatcher sync
        /// context for the application dispatcher and posts the work to it. Both the price fetch
        /// and the collection changes therefore run on the UI thread.
        /// </summary>
        public void DoLoaded()
        {
            ThreadPool.QueueUserWorkItem((state) =>
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(p =>
                {

                    try
                    {
                        GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            if (VipProducts != null)
                            {
                                // Clearing before refilling keeps a second load, such as the rerun
                                // after login, from listing products twice.
                                VipProducts.Clear();
                            }
                            // Products pass through SortOnceMonthOnlineOrOutLinePrice, are then
                            // ordered by buyCount ascending (3, 1, 2 becomes 1, 2, 3), and then go
                            // through AddRenewWeek. They are shown in that final order.
                            var products = EasyPayHelper.GetbuyOncPrice();
                            products = EasyPayHelper.SortOnceMonthOnlineOrOutLinePrice(products);
                            if (products != null && products.data != null)
                            {

                                products.data = products.data.OrderBy(d => d.buyCount).ToList();
                                products = EasyPayHelper.AddRenewWeek(products);
                                foreach (var item in products.data)
                                {
                                    var vipItem = new TorlaVexVipProductItemViewModel();
                                    vipItem.ThisProduct = item;
                                    // The Price text is the currency sign plus the raw price, e.g.
                                    // 9.9 gives ￥9.9. GenerateQR strips that sign to parse the
                                    // number back.
                                    vipItem.Price = "￥" + vipItem.ThisProduct.price.ToString();
                                    // Subjects containing this marker become single-use items, and
                                    // GenerateQR uses the same marker to choose its headline.
                                    if (item.subject.Contains("单次"))
                                    {
                                        vipItem.IsByOnce = true;
                                    }
                                    else
                                    {
                                        vipItem.IsByOnce = false;
                                        if (item.buyCount == 1)
                                        {
                                            vipItem.Price = "￥" + vipItem.ThisProduct.price.ToString();
                                        }
                                    }

                                    if (VipProducts == null)
                                    {
                                        VipProducts = new ObservableCollection<TorlaVexVipProductItemViewModel>();
                                    }
                                    vipItem.LoadUnTarget();
                                    VipProducts.Add(vipItem);
                                }
                            }
                            // Raised after the loop because VipProducts may have been replaced by
                            // a new collection above, which the auto-property would not announce.
                            RaisePropertyChanged(() => VipProducts);
                        });
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // Runs even when loading threw. It runs after the list-building delegate,
                        // so it sees the filled list. With no products, the selection and texts
                        // keep their previous values; otherwise both AB branches select the first
                        // item in list order.
                        GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            if (VipProducts != null)
                            {
                                if ("b".Equals(EasyPayHelper.AbOnceTest))
                                {
                                    if (VipProducts.Count > 0)
                                    {
                                        SelectedProduct = VipProducts[0];
                                        RealPrice = string.Format("¥{0}", SelectedProduct.ThisProduct.price);
                                        // The original price is shown as 1.2 times the real price,
                                        // e.g. 10 becomes 12.
                                        OrgPrice = string.Format("原价¥ {0}", SelectedProduct.ThisProduct.price * 1.2);
                                        if (selectedProduct.ThisProduct.isRenew)
                                        {
                                            TripTtitle = string.Format("本次保存只需要 ¥{0}", SelectedProduct.ThisProduct.price);
                                            SubTripTitle = @"「一杯奶茶钱就可以搞定!」";
                                        }
                                        else
                                        {
                                            TripTtitle = string.Format("本次保存只需要 ¥{0}", SelectedProduct.ThisProduct.price);
                                            SubTripTitle = @"「一杯奶茶钱就可以搞定!」";
                                        }
                                    }
                                }
                                else
                                {
                                    if (VipProducts.Count > 0)
                                    {
                                        SelectedProduct = VipProducts[0];
                                        RealPrice = string.Format("¥{0}", SelectedProduct.ThisProduct.price);
                                        OrgPrice = string.Format("原价¥ {0}", SelectedProduct.ThisProduct.price * 1.2);
                                        TripTtitle = string.Format("本次保存只需要 ¥{0}", SelectedProduct.ThisProduct.price);
                                        SubTripTitle = @"「一杯奶茶钱就可以搞定!」";
                                    }
                                }
                            }
                        });
                    }
                }, null);
            });
        }

        /// <summary>
        /// 当切换付款产品时，先切换底部的文本，然后再切换二维码
        /// </summary>
        public void GenerateQR()
        {

            if (SelectedProduct == null)
            {
                return;
            }
            if (PaymentConfig.NPUser == null)
            {
                NotLoggedOnMaskVisibility = Visibility.Visible;
            }
            else
            {
                NotLoggedOnMaskVisibility = Visibility.Collapsed;
            }

            // Renewal products use the Alipay signing code whatever IsWeChatPay holds, and switch
            // the Alipay renewal check on.
            if (SelectedProduct.ThisProduct.isRenew)
            {
                AliPaySignCheck();
                IsRenewWeChatCheck = false;
                IsRenewALiChatCheck = true;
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
                // In group b the renewal checks follow the payment method for one-time products.
                // In other groups they keep their current values.
                if ("b".Equals(EasyPayHelper.AbOnceTest) && !SelectedProduct.ThisProduct.isRenew)
                {
                    if (IsWeChatPay)
                    {
                        IsRenewWeChatCheck = true;
                        IsRenewALiChatCheck = false;
                    }
                    else
                    {
                        IsRenewWeChatCheck = false;
                        IsRenewALiChatCheck = true;
                    }
                }
            }


            // The texts are updated on the UI thread separately from the QR task, which may finish
            // later.
            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (VipProducts != null && VipProducts.Count > 0)
                {
                    if (SelectedProduct != null)
                    {
                        this.RealPrice = SelectedProduct.Price ?? "";
                        this.OrgPrice = SelectedProduct.Price_average;
                        if (SelectedProduct.ThisProduct.subject.Contains("单次"))
                        {
                            TripTtitle = "本次保存只需要 " + SelectedProduct.Price;
                            SubTripTitle = @"「一杯奶茶钱就可以搞定!」";
                        }
                        else
                        {
                            // The per-day price assumes a 30-day period, e.g. ￥45 gives 1.5. It
                            // parses the Price text built in DoLoaded, so that text must stay the
                            // sign followed by a number.
                            var dayPrice = (double.Parse(SelectedProduct.Price.Replace("￥", "")) / 30).ToString("#0.0");
                            if (SelectedProduct.ThisProduct.isRenew)
                            {
                                TripTtitle = "本次保存只需要 " + SelectedProduct.Price;
                                SubTripTitle = @"「一杯奶茶钱就可以搞定!」";
                            }
                            else
                            {
                                TripTtitle = "VIP尝鲜价,低至￥" + dayPrice + "/天";
                                SubTripTitle = @"无限录制和保存";
                            }
                        }
                    }
                }
            });

        }

        /// <summary>
        /// 绑定微信二位吗
        /// </summary>
        public void WechatPayCheck()
        {
            try
            {
                // The try block covers only creating and starting the task. The QR is built later
                // on a pool thread, which reads SelectedProduct when it runs, so a selection made
                // in between is the one used.
                new Task(() =>
                {
                    // The code is cached on the product as WechatQRSource and then shown.
                    SelectedProduct.WechatQRSource = EasyPayHelper.OnceBuyQRCode(SelectedProduct);
                    PayQRImage = SelectedProduct.WechatQRSource;
                }).Start();//生成支付二维码
            }
            catch (Exception)
            {
            }
        }

        public void AliPayCheck()
        {
            try
            {
                new Task(() =>
                {
                    // One-time Alipay code, cached on the product as AliQRSource before it is
                    // shown.
                    SelectedProduct.AliQRSource = EasyPayHelper.GetAliPayBitMapImage(SelectedProduct);
                    PayQRImage = SelectedProduct.AliQRSource;
                }).Start();//生成支付二维码
            }
            catch (Exception)
            {
                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                });
            }
        }

        public void AliPaySignCheck()
        {
            try
            {
                new Task(() =>
                {
                    // The signing code is also stored in AliQRSource, so it overwrites any
                    // one-time Alipay code cached on the same product.
                    SelectedProduct.AliQRSource = EasyPayHelper.GetAlipaySigningCodeBitMapImage(SelectedProduct);
                    PayQRImage = SelectedProduct.AliQRSource;
                }).Start();//生成支付二维码
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 监听绑定按钮按下选择支付微信事件
        /// </summary>
        public void WeChatClick()
        {
            // Regenerates the WeChat code even when a renewal product is selected, and records the
            // choice in PaymentConfig.SelectedPayment.
            IsWeChatPay = true;
            PaymentConfig.SelectedPayment = "wechat";
            WechatPayCheck();
            //微信无线续费按钮选择处理
            if ("b".Equals(EasyPayHelper.AbOnceTest))
            {
                IsRenewWeChatCheck = true;
                IsRenewALiChatCheck = false;
            }
        }
        /// <summary>
        /// 监听绑定按下选择支付宝事件
        /// </summary>
        public void ALiClick()
        {
            PaymentConfig.SelectedPayment = "alipay";
            // In group b a renewal product gets the signing code and returns early, so IsWeChatPay
            // keeps its previous value. Otherwise a one-time Alipay code is built and IsWeChatPay
            // is cleared.
            if ("b".Equals(EasyPayHelper.AbOnceTest))
            {
                if (SelectedProduct.ThisProduct.isRenew)
                {
                    AliPaySignCheck();
                    return;
                }
            }
            AliPayCheck();
            IsWeChatPay = false;
        }

        /// <summary>
        /// 关闭命令,关闭用户控件
        /// </summary>
        public void CloseClontrol()
        {
            // Result reflects what the user holds at close time: VIP status or any remaining uses
            // gives true. One analytics event is sent per branch; then the host closes the dialog
            // and polling is cancelled. An exception anywhere, including in the analytics call,
            // silently skips the remaining steps.
            try
            {
                if (EasyPayHelper.IsVip)
                {
                    NetPowAnalysisHelp.SendCusctomTorlaVex("BuyOnceLimit", "按次弹窗-关闭(是VIP)");
                    Result = true;
                }
                else
                {
                    if (PathUtils.GetFunctionOnces() > 0)
                    {
                        NetPowAnalysisHelp.SendCusctomTorlaVex("BuyOnceLimit", "按次弹窗-关闭(购买按次)");
                        Result = true;
                    }
                    else
                    {
                        Result = false;
                        NetPowAnalysisHelp.SendCusctomTorlaVex("BuyOnceLimit", "按次弹窗-关闭(非VIP)");
                    }
                }
                CloseAction();
                if (tokenSource != null)
                {
                    tokenSource.Cancel();
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// 登录命令
        /// </summary>
        public void LocginAction()
        {
            // Opens the personal center with the main window as owner, then reruns
            // CheckPromotionStatus so a user who logged in there gets the product list and
            // polling. If NPUser is still null afterwards, reading its functions throws and the
            // catch ends the method.
            try
            {
                NetPowAnalysisHelp.SendCusctomTorlaVex("BuyOnceLimit", "按次弹窗-点击登录");
                EasyPayHelper.ShowPersonalCenterWindow(true, Application.Current.MainWindow);
                CheckPromotionStatus();
                var functions = PaymentConfig.NPUser.functions;
                if (functions != null)
                {

                    foreach (var item in functions)
                    {
                        if (int.Parse(item["useNumber"]) > 0)
                        {
                            Result = true;
                            CloseAction();
                            if (tokenSource != null)
                            {
                                tokenSource.Cancel();
                            }
                        }


                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
