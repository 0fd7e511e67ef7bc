/*
 * Creates payment orders and runs the account login check for the recorder's purchase flow.
 * GenerateOrder reports a new order, asks Sdk360PayHelper for a QR-code order and, on success,
 * stores and registers the order number. CheckLeveLConfigAsync uses a login-info file in the temp
 * directory to choose between a cached access token, a full SDK login that fetches an account ID
 * over HTTP, or a fresh login prompt. The login path reports start and end events through
 * SendCompletPoint, and each failure branch calls SixOneEightActionDelegate with the current
 * IsCanShowAction before setting it to true.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using TorlaVexZip;
using TorlaVexZip.LySdk;
using TorlaVexZip.LySdk.ApiSign;
using Newtonsoft.Json;
using QRCoder;
using RestSharp;
using RestSharp.Authenticators;
using DataFormat = RestSharp.DataFormat;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.EasyPay.LySDK;
using ScreenRecorderPlus.EasyPay.Tool;
using SDK360Pay;
using SDK360Pay.Models;

namespace ScreenRecorderPlus.EasyPay
{
    /// <summary>
    /// 6点2.8
    /// </summary>
    public static partial class EasyPayHelper
    {
        private sealed partial class PurchaseContext
        {
            public async Task<PayResult> GenerateOrder()
            {
                try
                {
                    // The SDK is initialized lazily here, so the first order attempt pays the
                    // initialization cost.
                    if (!_360SDKTool.IsInitialize)
                    {
                        _360SDKTool.Init();
                    }
                    // RealPrice is a decimal string; both the order report and the amount
                    // conversion below parse it, so a non-numeric price ends in the catch and
                    // returns null.
                    string totalAmount = SelectedPurchaseItem.RealPrice;
                    // Install and update times are joined with a dash into a single string sent
                    // with the order report.
                    string updateTimesInfo = Utils.GetInstallDateTime().ToString("yyyy-MM-dd HH:mm:ss") + "-" + Utils.GetUpdateDateTime().ToString("yyyy-MM-dd HH:mm:ss");
                    // The order number is a 17-digit millisecond timestamp followed by four digits
                    // from Next(1000, 9999), which gives 1000 to 9998, so it is always 21
                    // characters.
                    string orderNo = DateTime.Now.ToString("yyyyMMddHHmmssfff") + new Random().Next(1000, 9999).ToString();
                    string orderdesc = SelectedPurchaseItem.Subject + "-" + PaymentConfig.Lantanex_ChannelName;
                    // The payment order is only created when this report returns true; a false
                    // result skips payment entirely and returns null.
                    if (QHOrderReport.UploadOrderAsync(PaymentConfig.NPUser?.userIdToken, orderNo, double.Parse(totalAmount), SelectedPurchaseItem.VIPType.GetValueOrDefault().ToString(), orderdesc, PaymentConfig.Lantanex_AUTH_PackageVersionCode, updateTimesInfo))
                    {
                        // Amount is converted to hundredths and rounded, so a price of "19.9"
                        // gives 1989.999… before rounding and 1990 after; rounding avoids the
                        // truncation a plain cast would cause.
                        Sdk360OrderResponse val = Sdk360PayHelper.CreateQrcodeOrder(new Sdk360OrderRequest
                        {
                            OrderId = orderNo,
                            Amount = (uint)Math.Round(double.Parse(totalAmount) * 100.0),
                            OrderCreateTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                            UserId = PaymentConfig.NPUser.userIdToken,
                            ProductId = SelectedPurchaseItem.StoreID,
                            ProductDescription = orderdesc,
                            Attach = SelectedPurchaseItem.VIPType.GetValueOrDefault().ToString()
                        });
                        // Errno 0 is the only success case; any other value returns null without
                        // recording the order.
                        if (val.Errno == 0)
                        {
                            Console.WriteLine("支付二维码：" + val.QrCode);
                            // The order number is stored on the context and handed to AddOrder
                            // only after the QR order succeeds, so failed attempts leave no order
                            // behind.
                            OrderNo = orderNo;
                            EasyPayHelper.AddOrder(OrderNo);
                            return new PayResult
                            {
                                IsSuccess = true,
                                SuccessMessage = val?.QrCode,
                                PurchaseOrder = OrderNo
                            };
                        }
                        return null;
                    }
                    return null;
                }
                catch (Exception)
                {
                    // Every exception, including a null NPUser at UserId, collapses to the same
                    // null result as a rejected order.
                    return null;
                }
            }
        }

        public static async Task<bool> CheckLeveLConfigAsync(bool useCache, bool isAutoLogin)
        {
            try
            {
                // The existence of this file decides which branch runs: present means a previous
                // login may be reusable, absent means the user state is cleared.
                string text = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "recorderLoginInfo.xml");
                if (File.Exists(text))
                {
                    // When the file exists but useCache is false, nothing is changed and the
                    // method still returns true.
                    if (useCache)
                    {
                        if (Utils.IsLoginInfoMsgExpir())
                        {
                            // NPUser is created on demand so the cached access token has somewhere
                            // to live.
                            if (PaymentConfig.NPUser == null)
                            {
                                PaymentConfig.NPUser = new TorlaVexUser();
                            }
                            PaymentConfig.NPUser.accessToken = Utils.GetCacheLoginAccessToken();
                            IsVip = false;
                        }
                        else
                        {
                            SendCompletPoint?.Invoke("登录链路", "开始", isAutoLogin ? "自动" : "手动", "", "", true);
                            IsVip = false;
                            // The SDK is initialized with the login and logout callbacks before
                            // connectivity is checked, but its result code is only read when the
                            // network is up.
                            int exCode = LyHelp.LYSDK_LidInit(JsonConvert.SerializeObject(new LoginParamJsonModel()), LOGIN_CALLBACK, LOGOUT_CALLBACK);
                            if (NetWorkHelp.IsConnectInternet())
                            {
                                if (exCode == 0)
                                {
                                    // The login status is written into a 1024-character buffer and
                                    // parsed as JSON; the same capacity is passed to the call.
                                    StringBuilder sb = new StringBuilder(1024);
                                    LyHelp.LYSDK_LidGetLoginStatus(sb, 1024);
                                    LoginContentJsonModel loginfo = JsonConvert.DeserializeObject<LoginContentJsonModel>(sb.ToString());
                                    LyUserInfo.Instance.Token = loginfo.LoginInfo.Token;
                                    // The login window is only opened for a manual check when the
                                    // SDK reports no active login; it is parented to the main
                                    // window's handle.
                                    if (!loginfo.LoginInfo.LoginStatus && !isAutoLogin)
                                    {
                                        IsCanShowAction = true;
                                        LyHelp.LYSDK_LidLogin(new System.Windows.Interop.WindowInteropHelper(Application.Current?.MainWindow).Handle);
                                    }
                                    // A literal "null" string is treated the same as a missing
                                    // token.
                                    if (!string.IsNullOrEmpty(LyUserInfo.Instance.Token) && LyUserInfo.Instance.Token != "null")
                                    {
                                        RestClient client = new RestClient();

                                        client.Timeout = 30000;
                                        RestRequest request = new RestRequest(LyHelp.GetLenovoIDUrl, Method.POST, DataFormat.Json);
                                        request.AddHeader("token", LyUserInfo.Instance.Token);
                                        request.AddHeader("realm", LyHelp.LenovoRealm);

                                        BaseModel baseParams = new BaseModel();

                                        // 将模型转换为SortedDictionary参数
                                        var baseParamsJson = JsonConvert.SerializeObject(baseParams);
                                        // Round-tripping the model through JSON into a
                                        // SortedDictionary gives the signing routine its fields in
                                        // key order.
                                        SortedDictionary<string, string> parameters = JsonConvert.DeserializeObject<SortedDictionary<string, string>>(baseParamsJson);
                                        // 生成签名
                                        string sign = SignGenereate.CreateRequestMySign(parameters);

                                        // The signature is set on the model after the parameters
                                        // were captured, so the body sent carries the sign
                                        // alongside the fields it was computed from.
                                        baseParams.sign = sign;
                                        request.AddJsonBody(baseParams);
                                        IRestResponse<HttpMessageModel> response = client.Post<HttpMessageModel>(request);
                                        if (response.IsSuccessful)
                                        {
                                            // The returned data field becomes the account ID used
                                            // to load the user's level info for this package.
                                            LyUserInfo.Instance.LenovoID = response.Data.data;
                                            GetLeveModeUserInfo(LyUserInfo.Instance.LenovoID, PaymentConfig.PACKAGE_NAME, isAutoLogin);
                                        }
                                        else
                                        {
                                            // If building the message with the status code throws,
                                            // the event is sent again without it, so a failure is
                                            // still reported.
                                            try
                                            {
                                                SendCompletPoint?.Invoke("登录链路", "结束", isAutoLogin ? "自动" : "手动", "失败", "GetLenovoIDUrl请求失败:" + response.StatusCode.ToString(), true);
                                            }
                                            catch (Exception)
                                            {
                                                SendCompletPoint?.Invoke("登录链路", "结束", isAutoLogin ? "自动" : "手动", "失败", "GetLenovoIDUrl请求失败", true);
                                            }
                                            // The delegate receives the value before it is reset
                                            // to true; on the manual path it is already true from
                                            // the login prompt.
                                            SixOneEightActionDelegate?.Invoke(IsCanShowAction);
                                            IsCanShowAction = true;
                                        }
                                    }
                                    else
                                    {
                                        SendCompletPoint?.Invoke("登录链路", "结束", isAutoLogin ? "自动" : "手动", "失败", "Token未获取到", true);
                                        SixOneEightActionDelegate?.Invoke(IsCanShowAction);
                                        IsCanShowAction = true;
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        SendCompletPoint?.Invoke("登录链路", "结束", isAutoLogin ? "自动" : "手动", "失败", "LYSDK_LidInit:" + exCode.ToString(), true);
                                    }
                                    catch (Exception)
                                    {
                                        SendCompletPoint?.Invoke("登录链路", "结束", isAutoLogin ? "自动" : "手动", "失败", "LYSDK_LidInit:nil", true);
                                    }

                                    SixOneEightActionDelegate?.Invoke(IsCanShowAction);
                                    IsCanShowAction = true;
                                }
                            }
                            else
                            {
                                SendCompletPoint?.Invoke("登录链路", "结束", isAutoLogin ? "自动" : "手动", "失败", "网络链接失败", true);
                                SixOneEightActionDelegate?.Invoke(IsCanShowAction);
                                IsCanShowAction = true;
                            }
                        }
                    }
                }
                else
                {
                    // No login file means any previous user is cleared and VIP status dropped
                    // before choosing how to log in.
                    PaymentConfig.NPUser = null;
                    IsVip = false;
                    if (File.Exists(text))
                    {
                        File.Delete(text);
                    }

                    // A manual check shows the login view; an automatic one only re-initializes
                    // the SDK and signals the delegate, without prompting.
                    if (!isAutoLogin)
                    {
                        IsCanShowAction = true;
                        SendCompletPoint?.Invoke("登录链路", "开始", isAutoLogin ? "自动" : "手动", "", "", true);

                        ShowLeveLoginView();
                    }
                    else
                    {
                        LyHelp.LYSDK_LidInit(JsonConvert.SerializeObject(new LoginParamJsonModel()), LOGIN_CALLBACK, LOGOUT_CALLBACK);
                        SixOneEightActionDelegate?.Invoke(IsCanShowAction);
                        IsCanShowAction = true;
                    }
                }

                // True means the check ran without throwing, not that the user is logged in; login
                // results are delivered through the events and callbacks instead.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
