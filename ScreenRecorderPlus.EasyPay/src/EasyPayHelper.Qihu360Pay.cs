/*
 * Runs a QR-code payment flow through Sdk360PayHelper and reconciles paid orders with purchase
 * reporting. GetOnceQIHUOrder uploads an order record, asks the SDK for a QR order and stores the
 * result in the shared QRCodes list. The PayStatusChanged handler later matches a confirmed
 * payment to that list by order ID and reports it once. FindOnceBuyDealToSend does a second check
 * against locally saved orders and server order history. Both paths share the static
 * CannotSendPurchase flag, so one report blocks the other. RegistQHLyPayStatue must run before a
 * payment is confirmed, or the handler never sees the event.
 */
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TorlaVexZip.LySdk.ApiSign;
using RestSharp;
using SDK360Pay;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.EasyPay.LySDK;
using ScreenRecorderPlus.EasyPay.Tool;
using ScreenRecorderPlus.EasyPay.ViewModels;
using ScreenRecorderPlus.EasyPay.ViewModels.TorlaVex;
using ScreenRecorderPlus.EasyPay.Views;
using ScreenRecorderPlus.EasyPay.Views.TorlaVex;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using GalaSoft.MvvmLight.Threading;
using Application = System.Windows.Application;
using GalaSoft.MvvmLight.Messaging;
using System.Net.Http;

namespace ScreenRecorderPlus.EasyPay
{
    public static partial class EasyPayHelper
    {
        /// <summary>
        /// Shared list of QR orders built by GetOnceQIHUOrder; the payment handler scans it by
        /// PurchaseOrder to find what to report. Nothing in this file removes entries.
        /// </summary>
        public static List<QRCodeModel> QRCodes = new List<QRCodeModel>();

        /// <summary>
        /// Unsubscribing before subscribing leaves one handler attached however often this is
        /// called, so a confirmation is not handled twice.
        /// </summary>
        public static void RegistQHLyPayStatue()
        {

            Sdk360PayHelper.PayStatusChanged -= Sdk360PayHelper_PayStatusChanged;
            Sdk360PayHelper.PayStatusChanged += Sdk360PayHelper_PayStatusChanged;
        }



        /// <summary>
        /// PayConfirm only logs the order ID and forwards it through SendCustomDataDelegate.
        /// PayConfirmed marks the event handled and checks VIP state on the UI thread before
        /// reporting the matching QR order.
        /// </summary>
        private static void Sdk360PayHelper_PayStatusChanged(Sdk360PayStatusChangedEventArgs e)
        {
            // Both sides are cast to int, so the statuses are compared by numeric value.
            if ((int)e.PayStatus == (int)Sdk360PayStatus.PayConfirm)
            {
                Console.WriteLine("支付成功-等待权益到账-" + e.OrderContext.OrderRequest.OrderId);
                SendCustomDataDelegate?.Invoke("收到支付回调", e.OrderContext.OrderRequest.OrderId);
                return;
            }
            if ((int)e.PayStatus == (int)Sdk360PayStatus.PayConfirmed)
            {
                Console.WriteLine("支付成功-权益已到账-" + e.OrderContext.OrderRequest.OrderId);
                e.Handled = true;
                // The lambda runs on the UI thread through Dispatcher.Invoke.
                // CheckTorlaVexVipState is called before NPUser and its isVip flag are read.
                Application.Current.Dispatcher.Invoke(async () =>
                   {
                       CheckTorlaVexVipState();
                       if (PaymentConfig.NPUser != null)
                       {
                           if (PaymentConfig.NPUser.isVip)
                           {
                               if (!string.IsNullOrEmpty(e.OrderContext.OrderRequest.OrderId))
                               {

                                   // A malformed RealPrice or missing PayResult throws inside the
                                   // loop; the empty catch swallows it, and nothing is reported
                                   // for that event.
                                   try
                                   {
                                       foreach (QRCodeModel item in QRCodes)
                                       {
                                           if (item.PayResult.PurchaseOrder == e.OrderContext.OrderRequest.OrderId)
                                           {
                                               if (!item.IsReported)
                                               {
                                                   // Setting CannotSendPurchase before reporting makes
                                                   // the VIP branch of FindOnceBuyDealToSend skip its
                                                   // own report, so the purchase is not reported by
                                                   // both paths.
                                                   CannotSendPurchase = true;
                                                   // The price goes out in cents: RealPrice "30"
                                                   // becomes 3000. A null VIPType is sent as -1.
                                                   ReportPurchase?.Invoke(item.PurchaseItem.VIPType ?? -1, (int)(double.Parse(item.PurchaseItem.RealPrice) * 100L), "CNY", "QH360LY", item.PayResult.PurchaseOrder, true, true);
                                                   // IsReported plus the return below limits each QR
                                                   // order to one report, even if PayConfirmed arrives
                                                   // again for the same order ID.
                                                   item.IsReported = true;
                                                   // The empty payload is sent with the token
                                                   // "CloseQHVIP"; only recipients registered for that
                                                   // token receive it.
                                                   Messenger.Default.Send("", "CloseQHVIP");
                                                   return;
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

                   });
            }

        }

        /// <summary>
        /// For the QihuIntermodal platform, initializes the SDK and returns its result, reporting a
        /// failure first. Any other platform returns true without touching the SDK, so true means
        /// "ready or not needed".
        /// </summary>
        public static bool InitQiHuSDK()
        {
            if (PaymentConfig.ServicesPlatform == PayServicesPlatform.QihuIntermodal)
            {

                bool initialized = Sdk360PayHelper.Init(new Sdk360Env()
                {
                    AppId = "YOUR_APP_ID", // 你的application_id，注意要和sdk.json中相同；
                    Qid = 0, // 360应用市场ID必传，注意要和sdk.json中相同；
                });
                if (!initialized)
                {
                    SendCustomDataDelegate?.Invoke("360SDK初始化失败", "失败");
                }
                return initialized;
            }
            else
                return true;
        }

        /// <summary>
        /// Scans the application's open windows and stops at the first TorlaVexVIPWindow; the
        /// answer depends only on window type.
        /// </summary>
        public static bool CheckFormIsOpen(string asFormName)
        {
            bool isOpen = false;
            foreach (Window item in Application.Current.Windows)
            {
                if (item is TorlaVexVIPWindow)
                {
                    isOpen = true;
                    break;
                }
            }
            return isOpen;
        }

        /// <summary>
        /// Returns a PayResult whose SuccessMessage is the QR code content. Returns null when there
        /// is no user, when the order upload returns false, when the SDK reports a non-zero Errno,
        /// or when any step throws.
        /// </summary>
        public static PayResult GetOnceQIHUOrder(TorlaVexVipProductItemViewModel SelectedProduct)
        {
            try
            {
                if (PaymentConfig.NPUser == null)
                    return null;
                string price = SelectedProduct.ThisProduct.price.ToString();
                // The display price wins over the product's numeric price when it carries the
                // full-width "￥" sign: "￥30" becomes "30". Only that character is stripped.
                if (SelectedProduct.Price.Contains("￥"))
                {
                    price = SelectedProduct.Price.Replace("￥", "");
                }
                string realprice = price;
                string InstallTime_UpdateTime = Utils.GetInstallDateTime().ToString("yyyy-MM-dd HH:mm:ss") + "-" + Utils.GetUpdateDateTime().ToString("yyyy-MM-dd HH:mm:ss");
                // The ID is a 17-digit millisecond timestamp followed by a random number from 1000
                // to 9998, since Next excludes its upper bound. That gives 21 characters, which
                // the payment handler later matches against.
                string OrderId = DateTime.Now.ToString("yyyyMMddHHmmssfff") + new Random().Next(1000, 9999).ToString();
                string productDescription = SelectedProduct.ThisProduct.subject + "-" + Utils.GetDescription(PaymentConfig.ServicesPlatform);
                string UserId = PaymentConfig.NPUser?.userIdToken;
                // The order is recorded with the reporting service first; the SDK QR order is
                // created only when this returns true.
                var res = QHOrderReport.UploadOrderAsync(UserId, OrderId, double.Parse(realprice), SelectedProduct.ThisProduct.buyCount.ToString(), productDescription, PaymentConfig.Lantanex_AUTH_PackageVersionCode, InstallTime_UpdateTime);
                if (res)
                {

                    // The request's Amount is in cents, rounded rather than truncated: "29.9"
                    // gives 2989.999… before rounding and 2990 after. OrderCreateTime is Unix
                    // seconds in UTC.
                    Sdk360OrderResponse sdk360Order = Sdk360PayHelper.CreateQrcodeOrder(new Sdk360OrderRequest
                    {
                        OrderId = OrderId,
                        Amount = (uint)Math.Round(double.Parse(realprice) * 100),
                        OrderCreateTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                        UserId = UserId,
                        ProductId = SelectedProduct.ThisProduct.functionId,
                        ProductDescription = productDescription,
                        Attach = SelectedProduct.ThisProduct.buyCount.ToString()
                    });

                    // Errno 0 is the only success case; any other value falls through to return
                    // null without recording the order.
                    if (sdk360Order.Errno == 0)
                    {
                        Console.WriteLine("支付二维码：" + sdk360Order.QrCode);
                        // OrderNo holds the most recent order ID in shared static state, and the
                        // same ID is passed to AddOrder.
                        OrderNo = OrderId;
                        AddOrder(OrderNo);
                        PayResult result = new PayResult
                        {
                            IsSuccess = true,
                            SuccessMessage = sdk360Order?.QrCode,
                            PurchaseOrder = OrderNo
                        };
                        // buyCount is sent to the SDK as Attach and stored here as VIPType. The
                        // payment handler later reports that VIPType and parses RealPrice into
                        // cents.
                        PurchaseItem purchaseItem = new PurchaseItem()
                        {
                            Price = "¥" + realprice,
                            DisplayPrice = "¥" + realprice,
                            RealPrice = realprice.ToString(),
                            Name = "一个月",
                            StoreID = SelectedProduct.ThisProduct.functionId,
                            VIPType = SelectedProduct.ThisProduct.buyCount,
                            IsRecommand = true,
                            Subject = SelectedProduct.ThisProduct.subject
                        };
                        // This entry is what Sdk360PayHelper_PayStatusChanged looks up by
                        // PurchaseOrder when the payment is confirmed; IsReported starts unset.
                        QRCodes.Add(new QRCodeModel
                        {
                            CurrentLoginType = LoginType.Wechat,
                            PayResult = result,
                            PurchaseItem = purchaseItem,
                            CreatTime = DateTime.Now
                        });
                        return result;

                    }
                    return null;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Runs on the thread pool. With IsVip false it handles per-use purchases; with true it
        /// handles memberships. Each branch only acts when a user exists and EasyPayHelper.IsVip
        /// equals the argument; otherwise it returns false.
        /// </summary>
        public static async Task<bool> FindOnceBuyDealToSend(bool IsVip)
        {
            return await Task.Run(async () =>
            {
                try
                {
                    bool ResultIsSuccess = false;
                    if (!IsVip)
                    {
                        if (PaymentConfig.NPUser != null && EasyPayHelper.IsVip == false)
                        {
                            LocalStorageOrderModel localStorageOrder = new LocalStorageOrderModel();
                            // LoadConfig fills localStorageOrder through ref; Item1 tells whether
                            // loading succeeded, and nothing else happens when it did not.
                            var result = JsonConfig.LoadConfig(ref localStorageOrder);
                            if (result.Item1)
                            {
                                if (localStorageOrder.OrderInfo?.Count > 0)
                                {
                                    List<OrderModel> getOrders = (await GetHistoricalOrders()).Item2;
                                    // Only server orders with a non-blank orderNo and state "1"
                                    // are considered. Each is matched to a local order by
                                    // outTradeNo.
                                    List<OrderModel> queryOrderResponses =
                                        getOrders?.Where(x => !string.IsNullOrWhiteSpace(x.orderNo) && x.state.Equals("1"))?.ToList();
                                    if (queryOrderResponses.Count() > 0)
                                    {
                                        foreach (var item in queryOrderResponses)
                                        {
                                            var order = localStorageOrder.OrderInfo.FirstOrDefault(x => x.OrderNo.Equals(item.outTradeNo));
                                            if (order != null)
                                            {
                                                var userInfo = await GetUserInfo();
                                                // The purchase is reported only when the user has a
                                                // positive per-use balance after GetUserInfo;
                                                // otherwise a notice is sent instead.
                                                var haveOnce = GetFunctionOnces();
                                                if (haveOnce > 0)
                                                {
                                                    ResultIsSuccess = true;
                                                    OnceOmitSend = true;
                                                    // Amounts go out in cents, rounded: an orderAmount
                                                    // of 29.9 gives 2990.
                                                    ReportPurchase?.Invoke(item.vipLength, (int)Math.Round(item.orderAmount * 100f), "CNY", item.datasource, item.outTradeNo, true, true);
                                                }
                                                else
                                                {
                                                    SendSuccessPurchase?.Invoke("查询会员订单", "未获取到按次次数", "");
                                                }
                                                // The local order is removed whether or not it was
                                                // reported. The change is saved only when at least
                                                // one report happened, so otherwise the file keeps
                                                // the order and a later call matches it again.
                                                localStorageOrder.OrderInfo.Remove(order);
                                            }
                                        }
                                        if (ResultIsSuccess)
                                        {
                                            localStorageOrder.UpLoadTime = DateTime.Now;
                                            JsonConfig.SaveConfig(localStorageOrder, null, true);
                                            SendSuccessPurchase?.Invoke("查询会员订单", "保存成功", "");
                                        }
                                        else
                                        {
                                            SendSuccessPurchase?.Invoke("查询会员订单", "保存失败", "");
                                        }
                                    }

                                }
                            }
                        }
                        return ResultIsSuccess;
                    }
                    else
                    {
                        if (PaymentConfig.NPUser != null && EasyPayHelper.IsVip == true)
                        {
                            LocalStorageOrderModel localStorageOrder = new LocalStorageOrderModel();
                            var result = JsonConfig.LoadConfig(ref localStorageOrder);
                            if (result.Item1)
                            {
                                if (localStorageOrder.OrderInfo?.Count > 0)
                                {
                                    List<OrderModel> getOrders = (await GetHistoricalOrders()).Item2;
                                    List<OrderModel> queryOrderResponses =
                                        getOrders?.Where(x => !string.IsNullOrWhiteSpace(x.orderNo) && x.state.Equals("1"))?.ToList();
                                    if (queryOrderResponses.Count() > 0)
                                    {
                                        foreach (var item in queryOrderResponses)
                                        {
                                            var order = localStorageOrder.OrderInfo.FirstOrDefault(x => x.OrderNo.Equals(item.outTradeNo));
                                            if (order != null)
                                            {
                                                var userInfo = await GetUserInfo();
                                                // The current CannotSendPurchase value is sent out
                                                // before it is tested, as "ture" or "flase".
                                                SendSuccessPurchase?.Invoke("查询会员订单", "CannotSendPurchase", CannotSendPurchase ? "ture" : "flase");
                                                // Once CannotSendPurchase is true, whether set here
                                                // or by the payment handler, every later match in
                                                // this branch is skipped. At most one membership
                                                // order is reported while the flag stays set.
                                                if (CannotSendPurchase == false)
                                                {
                                                    ResultIsSuccess = true;
                                                    CannotSendPurchase = true;
                                                    ReportPurchase?.Invoke(item.vipLength, (int)Math.Round(item.orderAmount * 100f), "CNY", item.datasource, item.outTradeNo, true, false);
                                                }
                                                else
                                                {
                                                    SendSuccessPurchase?.Invoke("查询会员订单", "埋点未发送", "CannotSendPurchase为true");
                                                }
                                                localStorageOrder.OrderInfo.Remove(order);
                                            }
                                        }
                                        if (ResultIsSuccess)
                                        {
                                            localStorageOrder.UpLoadTime = DateTime.Now;
                                            JsonConfig.SaveConfig(localStorageOrder, null, true);
                                            SendSuccessPurchase?.Invoke("查询会员订单", "保存成功", "");
                                        }
                                        else
                                        {
                                            SendSuccessPurchase?.Invoke("查询会员订单", "保存失败", "");
                                        }
                                    }
                                    else
                                    {
                                        // This branch, unlike the per-use one, sends a distinct
                                        // message for each early exit: no paid server orders, no
                                        // local orders, or a failed load.
                                        SendSuccessPurchase?.Invoke("查询会员订单", "保存失败", "未找到已购买的订单");
                                    }
                                }
                                else
                                {
                                    SendSuccessPurchase?.Invoke("查询会员订单", "保存失败", "未获取本地订单");
                                }
                            }
                            else
                            {
                                SendSuccessPurchase?.Invoke("查询会员订单", "保存失败", "result.Item1失败");
                            }
                        }
                        return ResultIsSuccess;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including one from loading or querying orders, is forwarded
                    // with its message, and the method returns false.
                    SendSuccessPurchase?.Invoke("查询会员订单", "调用崩溃", ex.Message);
                    return false;
                }
            });
        }


        /// <summary>
        /// Returns the useNumber of the first function entry with a positive count. For values "0",
        /// "5", "3" it returns 5. Returns 0 when there is no user, no functions, no positive count,
        /// or when a value fails to parse.
        /// </summary>
        public static int GetFunctionOnces()
        {
            try
            {
                int havedOnces = 0;
                if (PaymentConfig.NPUser != null)
                {
                    if (PaymentConfig.NPUser.functions != null)
                    {
                        foreach (var item in PaymentConfig.NPUser.functions)
                        {
                            var once = item["useNumber"];
                            if (int.Parse(once) > 0)
                            {
                                havedOnces = int.Parse(once);
                                break;
                            }
                        }
                    }
                    return havedOnces;
                }
                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }


        public static void GoToContactUs()
        {
            ContactUs?.Invoke();
        }

        #region 发现函数

        /// <summary>
        /// The response goes through SortRenewWeekPrice only when AbOnceTest is exactly "b";
        /// otherwise it comes back unchanged. Calling Equals on the literal tolerates a null
        /// AbOnceTest.
        /// </summary>
        public static TorlaVexProductResponse AddRenewWeek(TorlaVexProductResponse result)
        {
            if ("b".Equals(AbOnceTest))
            {
                result = Utils.SortRenewWeekPrice(result);
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Year 1, January 1, midnight: the same value as DateTime.MinValue.
        /// </summary>
        private static DateTime double12EndTime = new DateTime(1, 1, 1, 0, 0, 0);
        private static ABActiveModel activeModel = new ABActiveModel();

        [SuppressMessage("Style", "IDE0063:使用简单的 \"using\" 语句", Justification = "<挂起>")]
        private static RestClient restClient = new RestClient { Timeout = 30000 };


        /// <summary>
        /// POSTs to LyHelp.GetEvritraIDUrl with the user token and realm, then fetches level info
        /// for the returned ID. Returns true only when both the request succeeds and
        /// GetLeveModeInfo returns true.
        /// </summary>
        public static async Task<bool> IsLy()
        {
            return await Task.Run(async () =>
            {


                try
                {
                    bool ifInGetLeveID = false;
                    // This local client shadows the static restClient field; this method uses only
                    // the local one.
                    var restClient = new RestSharp.RestClient { Timeout = 30000 };
                    var request = new RestRequest(LyHelp.GetEvritraIDUrl, Method.POST);
                    request.AddHeader("token", LyUserInfo.Instance.Token);
                    request.AddHeader("realm", LyHelp.EvritraRealm);
                    BaseModel baseModel = new BaseModel();
                    // A JSON round trip turns baseModel into a key-ordered SortedDictionary, so
                    // the signature is computed over fields in a fixed order. The sign is then
                    // written back into the body being sent.
                    var sort = JsonConvert.DeserializeObject<SortedDictionary<string, string>>(JsonConvert.SerializeObject(baseModel));
                    baseModel.sign = SignGenereate.CreateRequestMySign(sort);
                    request.AddJsonBody(baseModel);
                    // The synchronous Post blocks the thread-pool thread from Task.Run, not the
                    // caller.
                    var response = restClient.Post<HttpMessageModel>(request);

                    if (response.IsSuccessful)
                    {
                        LyUserInfo.Instance.EvritraID = response.Data.data;
                        // GetLeveModeInfo runs only after the EvritraID has been stored from a
                        // successful response. Its result is the method's return value.
                        ifInGetLeveID = GetLeveModeInfo(LyUserInfo.Instance.EvritraID, PaymentConfig.PACKAGE_NAME);
                    }
                    else
                    {
                        try
                        {
                            // Reports the HTTP status and body. If building that message throws,
                            // the inner catch sends a fixed failure text instead.
                            SendCompletPoint?.Invoke("登录链路", "结束", "手动", "失败", "GetEvritraIDUrl:" + response.StatusCode + "," + response.Content, true);
                        }
                        catch (Exception)
                        {
                            SendCompletPoint?.Invoke("登录链路", "结束", "手动", "失败", "GetEvritraIDUrl:失败", true);

                        }
                    }
                    return ifInGetLeveID;
                }
                catch (Exception)
                {
                }
                // Reached only when something in the try block throws; the exception is dropped
                // and the result is false.
                return false;
            });
        }
    }



}
