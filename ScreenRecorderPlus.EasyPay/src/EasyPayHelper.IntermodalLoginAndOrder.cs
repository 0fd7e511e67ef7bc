/*
 * Signs in a user through a third-party login service and creates payment orders, both sharing
 * state held in PaymentConfig. IntermodalLogin posts a signed request, copies the returned user
 * fields into PaymentConfig.NPUser and IsVip, caches the user ID and token in a temp file, and
 * broadcasts the outcome through the MVVM Light messenger. CreateNPOrder posts the chosen purchase
 * item to the payment endpoint with RestSharp and, when a trade number comes back, records it in
 * PaymentConfig.OrderNumber and through AddOrder before returning it with its trade URL.
 */
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using RestSharp;
using ScreenRecorderPlus.EasyPay.Classes;
using TorlaVex = ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.EasyPay.LySDK;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace ScreenRecorderPlus.EasyPay
{
    public static partial class EasyPayHelper
    {
        public static async Task<bool> IntermodalLogin(string leveID, string packageName, bool isAutoLogin = false)
        {
            // An empty or null ID fails at once, with no request, no message and no completion
            // point.
            if (string.IsNullOrEmpty(leveID))
            {
                return false;
            }
            try
            {
                TorlaVex.GetThirdPartyLoginInfoParameters getThirdPartyLoginInfoParameters = new TorlaVex.GetThirdPartyLoginInfoParameters();
                getThirdPartyLoginInfoParameters.openId = leveID;
                getThirdPartyLoginInfoParameters.loginPlatform = "LX";
                getThirdPartyLoginInfoParameters.platformType = "windows";
                getThirdPartyLoginInfoParameters.packageName = packageName;
                // A dashless GUID is exactly 32 hex characters, so the Substring keeps every
                // character and the nonce is always 32 characters long.
                getThirdPartyLoginInfoParameters.noncestr = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
                getThirdPartyLoginInfoParameters.timestamp = Utils.GetTimeStamp();
                // The signature is computed from the same nonce and timestamp sent in the body
                // plus the shared key, so those two fields must be set before this line.
                getThirdPartyLoginInfoParameters.sign = Utils.GetSign(getThirdPartyLoginInfoParameters.noncestr, getThirdPartyLoginInfoParameters.timestamp, PaymentConfig.KEY);
                getThirdPartyLoginInfoParameters.head = new TorlaVex.Head();
                getThirdPartyLoginInfoParameters.head.flavorName = "windows";
                getThirdPartyLoginInfoParameters.head.packagename = packageName;
                getThirdPartyLoginInfoParameters.head.versioncode = PaymentConfig.Lantanex_AUTH_PackageVersionCode;
                string value = JsonConvert.SerializeObject(getThirdPartyLoginInfoParameters);
                // The HTTP call is synchronous; only the envelope's data field is kept, as a
                // dynamic value, because it can be either a string or an object.
                dynamic obj = JsonConvert.DeserializeObject<TorlaVex.TorlaVexLoginInfo>(Utils.SendHttpRequest(PaymentConfig.TORLAVEXLOGINURL, value, "application/json")).data;
                // A string data value becomes null, so the member accesses below throw and the
                // catch block reports the login as failed.
                if (obj is string)
                {
                    obj = null;
                }
                else
                {
                    // The object form is serialized back to JSON text and parsed into the typed
                    // user info.
                    obj = JsonConvert.DeserializeObject<TorlaVex.TorlaVexLoginInfo.TorlaVexUserInfo>(obj.ToString());
                }
                if (PaymentConfig.NPUser == null)
                {
                    PaymentConfig.NPUser = new TorlaVex.TorlaVexUser();
                }
                // The real and fake user IDs are both set to the same returned userId.
                PaymentConfig.NPUser.realUserId = (string)obj.userId;
                PaymentConfig.NPUser.fakeUserId = (string)obj.userId;
                PaymentConfig.NPUser.accessToken = (string)obj.accessToken;
                PaymentConfig.NPUser.isVip = (bool)obj.isR;
                PaymentConfig.NPUser.timeExpire = (string)obj.timeExpire;
                IsVip = PaymentConfig.NPUser.isVip;
                if (obj.functions != null)
                {
                    PaymentConfig.NPUser.functions = (Dictionary<string, string>[])obj.functions;
                }
                Dictionary<string, string> caches = new Dictionary<string, string>
                {
                    { "fakeUserId", PaymentConfig.NPUser.fakeUserId },
                    { "accessToken", PaymentConfig.NPUser.accessToken }
                };
                // The cache is written as JSON even though the file name ends in .xml, and each
                // successful login overwrites it.
                File.WriteAllText(Path.Combine(Path.GetTempPath(), "recorderLoginInfo.xml"), JsonConvert.SerializeObject(caches));
                // Listeners on the "LenvoLogin" token get "1" on success; the catch block sends
                // "0".
                Messenger.Default.Send("1", "LenvoLogin");
                // The completion point and action delegate are raised only for the two intermodal
                // platforms.
                if (TorlaVex.PayServicesPlatform.EvritraIntermodal == PaymentConfig.ServicesPlatform || PaymentConfig.ServicesPlatform == TorlaVex.PayServicesPlatform.FenvitorIntermodal)
                {
                    SendCompletPoint?.Invoke("登录链路", "结束", isAutoLogin ? "自动" : "手动", "成功", "", true);
                    SixOneEightActionDelegate?.Invoke(IsCanShowAction);
                }
                return true;
            }
            catch (Exception ex)
            {
                Messenger.Default.Send("0", "LenvoLogin");
                if (TorlaVex.PayServicesPlatform.EvritraIntermodal == PaymentConfig.ServicesPlatform || PaymentConfig.ServicesPlatform == TorlaVex.PayServicesPlatform.FenvitorIntermodal)
                {
                    SendCompletPoint?.Invoke("登录链路", "结束", isAutoLogin ? "自动" : "手动", "失败", ex.Message, true);
                }
                return false;
            }
        }

        public static async Task<PayResult> CreateNPOrder(PurchaseItem SelectedPurchaseItem)
        {
            try
            {
                string realPrice = SelectedPurchaseItem.RealPrice;
                RestRequest request = new RestRequest(PaymentConfig.CreatePaymentUrl, Method.POST, DataFormat.Json);
                RestClient restClient = new RestClient();
                restClient.Timeout = 30000;
                // Joins install and update times, each as yyyy-MM-dd HH:mm:ss, with a hyphen
                // between them.
                string installDate = Utils.GetInstallDateTime().ToString("yyyy-MM-dd HH:mm:ss") + "-" + Utils.GetUpdateDateTime().ToString("yyyy-MM-dd HH:mm:ss");
                // partnerOrder is the local time down to milliseconds followed by a random number
                // from 1000 to 9998, since Next excludes its upper bound; price is parsed from
                // RealPrice, so a non-numeric price throws and the method returns null.
                CreatePaymentModel createPaymentModel = new CreatePaymentModel
                {
                    userId = LyUserInfo.Instance.EvritraID,
                    token = LyUserInfo.Instance.Token,
                    partnerOrder = DateTime.Now.ToString("yyyyMMddHHmmssfff") + new Random().Next(1000, 9999),
                    functionId = SelectedPurchaseItem.StoreID.ToString(),
                    packageName = PaymentConfig.PACKAGE_NAME,
                    productName = SelectedPurchaseItem.Subject + "-" + PaymentConfig.Lantanex_ChannelName,
                    productDesc = SelectedPurchaseItem.Subject + "-" + PaymentConfig.Lantanex_ChannelName,
                    vipLength = SelectedPurchaseItem.VIPType.Value,
                    price = double.Parse(realPrice),
                    prices = realPrice,
                    installDate = installDate,
                    ver = PaymentConfig.Lantanex_AUTH_PackageVersionCode
                };
                request.AddJsonBody(createPaymentModel);
                IRestResponse<HttpPurchaseMessageModel> obj = restClient.Post<HttpPurchaseMessageModel>(request);
                // Success needs both a successful HTTP status and a non-empty tradeNo inside the
                // nested data.
                if (obj.IsSuccessful && obj.Data != null && obj.Data.data != null && !string.IsNullOrEmpty(obj.Data.data.tradeNo))
                {
                    string tradeNo = obj.Data.data.tradeNo;
                    PaymentConfig.OrderNumber = tradeNo;
                    AddOrder(tradeNo);
                    // SuccessMessage carries the trade URL, not a message text.
                    return new PayResult
                    {
                        IsSuccess = true,
                        SuccessMessage = obj.Data.data.tradeUrl,
                        PurchaseOrder = tradeNo
                    };
                }
                // A failed response and any thrown exception both yield null, so callers see
                // failure only as a null result.
                return null;
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
