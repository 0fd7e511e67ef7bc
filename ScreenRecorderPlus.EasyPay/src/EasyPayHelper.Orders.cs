/*
 * Checks the cached TorlaVex login against the token service to set the VIP state. It also fetches
 * the user's order history, records purchase order numbers in local JSON storage, and forwards two
 * order-code requests to other helpers. The VIP check reads a JSON cache in the temp folder and
 * sends a signed request with a fresh nonce and timestamp. On success it fills
 * PaymentConfig.NPUser and rewrites the cache with the returned access token. Otherwise it clears
 * NPUser and IsVip and deletes the cache. GetHistoricalOrders reads
 * PaymentConfig.NPUser.accessToken, so it expects a user set by that check, and IsResultOK is the
 * shared gate for REST responses.
 */
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace ScreenRecorderPlus.EasyPay
{
    public static partial class EasyPayHelper
    {
        /// <summary>
        /// Returns true only when the cache file exists and the token service returns user data.
        /// Every other path, including an exception inside the inner try, falls through to the
        /// reset that clears the user, clears IsVip and deletes the cache.
        /// </summary>
        private static bool GetNewCheckTorlaVexVipState()
        {
            try
            {
                bool isOK = false;


                // The cache lives in the system temp folder under a configured name, so it is
                // shared by every run for the same OS user.
                string cacheFile = Path.Combine(Path.GetTempPath(), PaymentConfig.QHLy_CacheFileName);
                if (File.Exists(cacheFile))
                {
                    try
                    {
                        // The cache must contain "accessToken". If that key is missing, the lookup
                        // below throws, the inner catch swallows the exception, and the cache is
                        // then deleted as invalid.
                        var result = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(cacheFile));
                        string cKey = PaymentConfig.KEY;
                        var quickGetTokenDatas = new Dictionary<string, string>
                        {
                            {"packageName",PaymentConfig.PACKAGE_NAME },                                               //packageName 是你申请的 TorlaVex 鸿蒙应用 APP 的包名
                            {"accessToken",result["accessToken"]},                            //accessToken : 用户的 token
                        };
                        //生成请求业务参数 构建请求参数进行签名
                        string noncestr = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
                        string timestamp = Utils.GetTimeStamp();
                        // The signature is computed from the nonce, timestamp and key only.
                        // packageName and accessToken are added to the body but are not passed to
                        // GetSign.
                        string quickGetTokenSign = Utils.GetSign(noncestr, timestamp, cKey);
                        quickGetTokenDatas.Add("noncestr", noncestr);
                        quickGetTokenDatas.Add("timestamp", timestamp);
                        quickGetTokenDatas.Add("sign", quickGetTokenSign);
                        string snapLoginRequestJSON = JsonConvert.SerializeObject(quickGetTokenDatas);

                        //发送请求
                        TorlaVexLoginInfo quickGetToken = JsonConvert.DeserializeObject<TorlaVexLoginInfo>(Utils.SendHttpRequest(PaymentConfig.TOKEN_URL, snapLoginRequestJSON, "application/json"));
                        // data is held as dynamic because its runtime type depends on what the
                        // JSON contained, so the string test below decides how it is read.
                        dynamic snapGetToken = quickGetToken.data;
                        // The data field may be a plain string or an object. A string counts as no
                        // user info and leads to the cache being cleared. Anything else is
                        // re-serialized and parsed as TorlaVexUserInfo.
                        if (snapGetToken is string)
                        {

                            snapGetToken = null;
                        }
                        else
                        {
                            snapGetToken = JsonConvert.DeserializeObject<TorlaVexLoginInfo.TorlaVexUserInfo>(snapGetToken.ToString());
                        }
                        if (snapGetToken != null)
                        {
                            // IsVip and NPUser.isVip both mirror the response's isR flag.
                            if (snapGetToken.isR)
                            {
                                IsVip = true;
                            }
                            else
                            {
                                IsVip = false;
                            }
                            PaymentConfig.NPUser = new TorlaVexUser();
                            PaymentConfig.NPUser.realUserId = snapGetToken.userId;
                            // fakeUserId comes from the cache, not from the response: the logins
                            // write it as "fakeUserId", the official-account login (360) as "userId".
                            PaymentConfig.NPUser.fakeUserId = result.TryGetValue("fakeUserId", out string cachedUserId) ? cachedUserId : result["userId"];
                            PaymentConfig.NPUser.accessToken = snapGetToken.accessToken;
                            PaymentConfig.NPUser.isVip = snapGetToken.isR;
                            PaymentConfig.NPUser.timeExpire = snapGetToken.timeExpire;
                            // When the response has no functions, the NPUser field keeps the
                            // default from its constructor.
                            if (snapGetToken.functions != null)
                            {
                                PaymentConfig.NPUser.functions = snapGetToken.functions;
                            }
                            // Only the token is replaced, and the other cached keys such as
                            // fakeUserId or userId are kept, so the next check sends the refreshed
                            // token.
                            result["accessToken"] = PaymentConfig.NPUser.accessToken;
                            File.WriteAllText(cacheFile, JsonConvert.SerializeObject(result));
                            
                            isOK = true;
                            return isOK;
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
                // Reached when there is no cache, when data was a string, or when the inner block
                // threw.
                PaymentConfig.NPUser = null;
                IsVip = false;
                if (File.Exists(cacheFile))
                {
                    File.Delete(cacheFile);
                }
                return isOK;
            }
            catch (Exception ex)
            {
                // Errors outside the inner block, such as a failing File.Delete, also report
                // false.
                return false;
            }
        }

        public static async Task<(bool, List<OrderModel>)> GetHistoricalOrders()
        {
            // Task.Run moves the blocking RestSharp Post off the caller's thread.
            return await Task.Run(() =>
             {
                 var loginModel=LantanexJsonModel.GetUserTokenLoginModel(PaymentConfig.NPUser.accessToken);
                 var request = new RestRequest(PaymentConfig.GETUSERORDERSURL, Method.POST);
                 request.AddJsonBody(loginModel);
                 var restResponse = restClient.Post<UserOrdersModel>(request);
                 if (IsResultOK(restResponse))
                 {
                     // An empty or null order list returns (false, null), exactly like a failed
                     // request, so callers cannot tell the two cases apart.
                     if (restResponse.Data.data?.Count > 0)
                     {
                         return (true, restResponse.Data.data);
                     }
                 }
                 return (false, null);
             });
        }

        /// <summary>
        /// Passes only on HTTP 200 with no transport exception and a deserialized body. If T has a
        /// "succ" property, its value's text must also parse as true. For example, a bool true
        /// becomes "True", which parses. Types without succ pass on the status checks alone.
        /// </summary>
        public static bool IsResultOK<T>(IRestResponse<T> restResponse)
        {
            if (restResponse.StatusCode == HttpStatusCode.OK && restResponse.ErrorException == null && restResponse.Data != null)
            {
                var succ = typeof(T).GetProperty("succ");
                if (succ != null)
                {
                    if (bool.TryParse(succ.GetValue(restResponse.Data).ToString(),out var result) && result)
                    {
                        return true;
                    }
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Appends the order number with a timestamp to the locally stored order list. Blank input
        /// is ignored, and any exception is swallowed.
        /// </summary>
        public static void AddOrder(string purchaseOrder)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(purchaseOrder))
                {
                    return;
                }


                LocalStorageOrderModel vipOrder = new LocalStorageOrderModel();
                // LoadConfig fills vipOrder through ref. Item1 reports success, and Item2 is
                // passed on as the failure detail.
                var loadResult = JsonConfig.LoadConfig(ref vipOrder);
                
                if (loadResult.Item1)
                {
                    // One timestamp serves as both the list's upload time and the new entry's
                    // creation time.
                    DateTime now = DateTime.Now;
                    vipOrder.UpLoadTime = now;
                    if (vipOrder.OrderInfo == null)
                    {
                        vipOrder.OrderInfo = new List<OrderInfo>();
                    }
                    vipOrder.OrderInfo.Add(new OrderInfo { CreationTime=now,OrderNo = purchaseOrder });
                    JsonConfig.SaveConfig(vipOrder);
                }
                else
                {
                    // On load failure nothing is saved. The failure is reported only if a
                    // SendCompletPoint handler is attached.
                    SendCompletPoint?.Invoke("查询会员订单", "新增订单", "","失败", loadResult.Item2, false);
                    
                }
            }
            catch (Exception)
            {

            }

        }
        /// <summary>
        /// Returns CreateNPOrder's task unchanged, without awaiting it.
        /// </summary>
        public static Task<PayResult> GetLevenModelCode(PurchaseItem SelectedPurchaseItem)
        {
            return CreateNPOrder(SelectedPurchaseItem);
        }
        /// <summary>
        /// Returns GetTorlavioModelCode's task unchanged, without awaiting it.
        /// </summary>
        public static Task<PayResult> GetQiHuModelCode(PurchaseItem SelectedPurchaseItem)
        {
            return GetTorlavioModelCode(SelectedPurchaseItem);

        }

       
        


    }
}
