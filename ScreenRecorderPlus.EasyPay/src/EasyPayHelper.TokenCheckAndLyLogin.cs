/*
 * Keeps two sign-in paths for the payment module. One path reads a token cache file from the temp
 * folder and sends a signed request to the server to check it. It then either refreshes the cached
 * token, the shared TorlaVex user and the VIP flag, or clears them and deletes the file. The other
 * path initializes the LY SDK, opens its login window when no TorlaVex user is loaded, stores the
 * SDK token in LyUserInfo and starts a background exchange that posts the token to the intermodal
 * token endpoint and then signs in through IntermodalLogin, reporting outcomes through
 * SendCompletPoint events.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using RestSharp;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.EasyPay.LySDK;
using static ScreenRecorderPlus.EasyPay.LySDK.LyHelp;
using ScreenRecorderPlus.EasyPay.Models;
using ScreenRecorderPlus.EasyPay.Views;
using SDKDemo.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;

namespace ScreenRecorderPlus.EasyPay
{
    public static partial class EasyPayHelper
    {
        #region TorlaVex 

        /// <summary>
        /// 读取缓存的令牌文件，向服务端校验并刷新TorlaVex用户及VIP状态。
        /// 校验失败时清除用户信息、VIP状态及缓存文件。
        /// </summary>
        public static void CheckTorlaVexVipState()
        {
            try
            {
                // The cache has a fixed name in the user temp folder, so it survives restarts and
                // is read by every call of this method.
                var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), PaymentConfig.QHLy_CacheFileName);
                if (File.Exists(dir))
                {
                    try
                    {
                        // The file holds a flat string map. A missing "accessToken" key, or a file
                        // that parses to null, throws here; the empty catch below then falls
                        // through to clearing the session.
                        var login_json = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(dir));

                        var torlaVex_params = new Dictionary<string, object>
                        {
                            { "packageName", PaymentConfig.PACKAGE_NAME },
                            { "accessToken", login_json["accessToken"] }
                        };

                        // A GUID string is 36 characters with four hyphens, so removing them
                        // leaves 32 hex digits and Substring(0, 32) keeps all of them as a new
                        // nonce for each request.
                        var noncestr = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
                        var timestamp = Utils.GetTimeStamp();
                        // The sign is computed only from the nonce, the timestamp and the key; the
                        // packageName and accessToken fields added above are not part of it.
                        var torlaVex_sign = Utils.GetSign(noncestr, timestamp, PaymentConfig.KEY);

                        torlaVex_params.Add("noncestr", noncestr);
                        torlaVex_params.Add("timestamp", timestamp);
                        torlaVex_params.Add("sign", torlaVex_sign);

                        var torlaVex_resultJson = JsonConvert.SerializeObject(torlaVex_params);
                        // The response envelope keeps data as an untyped object. A string there is
                        // treated as no user, and a null data makes the ToString call below throw,
                        // which also ends in clearing.
                        var torlaVex_result = JsonConvert.DeserializeObject<TorlaVexLoginInfo>(Utils.SendHttpRequest(PaymentConfig.TOKEN_URL, torlaVex_resultJson, "application/json")).data;
                        if (!(torlaVex_result is string))
                        {
                            // Turning data into its string form and parsing it again lets the
                            // untyped object be read as the typed user info.
                            var data = JsonConvert.DeserializeObject<TorlaVexLoginInfo.TorlaVexUserInfo>(torlaVex_result.ToString());
                            if (data != null)
                            {
                                if (data.isR)
                                {
                                    IsVip = true;
                                }
                                else
                                {
                                    IsVip = false;
                                }

                                //处理NPTocken
                                TorlaVexUser facilitator = new TorlaVexUser();
                                // Cache files written with "userId" use it for both ids. Otherwise
                                // "fakeUserId" must be present, because the indexer throws on a
                                // missing key and the catch then clears the session.
                                if (login_json.ContainsKey("userId"))
                                {
                                    facilitator.realUserId = login_json["userId"];
                                    facilitator.fakeUserId = login_json["userId"];
                                }
                                else
                                {
                                    facilitator.realUserId = login_json?["fakeUserId"];
                                    facilitator.fakeUserId = login_json?["fakeUserId"];
                                }
                                facilitator.accessToken = data.accessToken;
                                facilitator.isVip = data.isR;
                                facilitator.userId = data.userId;
                                facilitator.userIdToken = data.userId;
                                facilitator.timeExpire = data.timeExpire;
                                // The new user object replaces the shared one before functions are
                                // copied, so the copy goes onto the object just stored.
                                PaymentConfig.NPUser = facilitator;
                                // If the server sends no functions, the default from the new
                                // TorlaVexUser is kept.
                                if (data.functions != null)
                                {
                                    PaymentConfig.NPUser.functions = data.functions;
                                }
                                // Writing the refreshed token back means the next check sends the
                                // newest token instead of the one first cached.
                                login_json["accessToken"] = data.accessToken;
                                File.WriteAllText(dir, JsonConvert.SerializeObject(login_json));
                                // Subscribers are invoked after NPUser holds the refreshed token;
                                // the argument passed is an empty string.
                                SendAddHeaderTorlaVex?.Invoke("");

                                // Returning here is the only way past the clearing block below.
                                return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }

                // This is reached when the file is missing, the server gave no usable user, or any
                // step above threw. The session and VIP flag are reset and the cache file is
                // removed, so later checks start with no user.
                PaymentConfig.NPUser = null;
                EasyPayHelper.IsVip = false;
                if (File.Exists(dir))
                {
                    File.Delete(dir);
                }
            }
            catch (Exception ex)
            {

            }
        }

        #endregion

        #region LY

        /// <summary>
        /// Initializes the LY SDK and, when that succeeds, reads its login status and starts the
        /// token exchange without waiting for it. The outcome reaches callers through
        /// SendCompletPoint, and this method returns false on every path.
        /// </summary>
        public static async Task<bool> LYAutoLoginAsync(bool isAutoLogin, bool useCache = false)
        {
            var jsonModel = new LoginParamJsonModel();
            // Zero from LidInit means the SDK is ready. Any other value is reported in the default
            // branch as "LYSDK_LidInit:" plus the code, for example "LYSDK_LidInit:3".
            var ret = LyHelp.LYSDK_LidInit(JsonConvert.SerializeObject(jsonModel), LOGIN_CALLBACK, LOGOUT_CALLBACK);
            string errorMsg = "";
            switch (ret)
            {
                case 0:
                    // The login window opens only when no TorlaVex user is loaded, and it is owned
                    // by the main window handle.
                    if (PaymentConfig.NPUser == null)
                    {
                        LyHelp.LYSDK_LidLogin(new WindowInteropHelper(Application.Current?.MainWindow).Handle);
                    }
                    // The status is read into a 1024-character buffer whose capacity is passed as
                    // the size, so the SDK's JSON has to fit in it.
                    StringBuilder json = new StringBuilder(1024);
                    LyHelp.LYSDK_LidGetLoginStatus(json, 1024);

                    Debug.WriteLine("SDK返回数据=" + json);
                    // A status without LoginInfo throws on the next line. Nothing in this method
                    // catches it, so the returned task faults.
                    var loginContent = JsonConvert.DeserializeObject<LoginContentJsonModel>(json.ToString());

                    LyUserInfo.Instance.Token = loginContent.LoginInfo.Token;

                    // The literal text "null" is rejected along with empty or missing tokens.
                    if (string.IsNullOrEmpty(LyUserInfo.Instance.Token) || LyUserInfo.Instance.Token == "null")
                    {
                        SendCompletPoint?.Invoke("登录链路", "结束", "手动", "失败", "Token未获取到", true);
                    }
                    else
                    {
                        // The exchange runs on the thread pool and is not awaited, so this method
                        // can finish before the server answers.
                        LenovoIntermodalTokenToLoginInfo();
                    }
                    break;
                default:
                    try
                    {
                        errorMsg = "LYSDK_LidInit:" + ret.ToString();
                        SendCompletPoint?.Invoke("登录链路", "结束", "手动", "失败", errorMsg, true);
                    }
                    catch (Exception ex)
                    {
                        errorMsg = "LYSDK_LidInit:nil";
                        SendCompletPoint?.Invoke("登录链路", "结束", "手动", "失败", errorMsg, true);
                    }
                    break;
            }
            return false;
        }
        /// <summary>
        /// Same flow as LYAutoLoginAsync, but synchronous and wrapped in a try, so any exception,
        /// such as a status without LoginInfo, is reported as a failure event carrying the
        /// exception message.
        /// </summary>
        public static void ShowLeveLoginView()
        {
            try
            {
                var jsonModel = new LoginParamJsonModel();
                var ret = LyHelp.LYSDK_LidInit(JsonConvert.SerializeObject(jsonModel), LOGIN_CALLBACK, LOGOUT_CALLBACK);
                string errorMsg = "";
                switch (ret)
                {
                    case 0:
                        if (PaymentConfig.NPUser == null)
                        {
                            LyHelp.LYSDK_LidLogin(new WindowInteropHelper(Application.Current?.MainWindow).Handle);
                        }
                        StringBuilder json = new StringBuilder(1024);
                        LyHelp.LYSDK_LidGetLoginStatus(json, 1024);

                        Debug.WriteLine("SDK返回数据=" + json);
                        var loginContent = JsonConvert.DeserializeObject<LoginContentJsonModel>(json.ToString());

                        LyUserInfo.Instance.Token = loginContent.LoginInfo.Token;

                        if (string.IsNullOrEmpty(LyUserInfo.Instance.Token) || LyUserInfo.Instance.Token == "null")
                        {
                            SendCompletPoint?.Invoke("登录链路", "结束", "手动", "失败", "Token未获取到", true);
                        }
                        else
                        {
                            LenovoIntermodalTokenToLoginInfo();
                        }
                        break;
                    default:
                        try
                        {
                            errorMsg = "LYSDK_LidInit:" + ret.ToString();
                            SendCompletPoint?.Invoke("登录链路", "结束", "手动", "失败", errorMsg, true);
                        }
                        catch (Exception ex)
                        {
                            errorMsg = "LYSDK_LidInit:nil";
                            SendCompletPoint?.Invoke("登录链路", "结束", "手动", "失败", errorMsg, true);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {

                SendCompletPoint?.Invoke("登录链路", "结束", "手动", "失败", "LYSDK_LidInit:奔溃" + ex.Message, true);
            }

        }
        /// <summary>
        /// Exchanges the LY token stored in LyUserInfo for a TorlaVex sign-in on a background task.
        /// Callers that need the outcome must await the returned task.
        /// </summary>
        public static Task<bool> LenovoIntermodalTokenToLoginInfo()
        {
            return Task.Run(async () =>
            {
                var token = LyUserInfo.Instance.Token;
                var jsonModel = new LoginParamJsonModel();
                var ret = LyHelp.LYSDK_LidInit(JsonConvert.SerializeObject(jsonModel), LOGIN_CALLBACK, LOGOUT_CALLBACK);

                // The member OpenId becomes membId. If the SDK returns no user info, it is null
                // and is still sent.
                var loginInfo = LyLib.LyAccount.GetUserInfo();
                var leveID = loginInfo?.Data?.Member?.OpenId;
                #region new

                Dictionary<string, object> myDictionary = new Dictionary<string, object>();
                // noncestr and timestamp both come from GetTimeStamp here, unlike the GUID nonce
                // used by the token check.
                myDictionary.Add("noncestr", Utils.GetTimeStamp());
                myDictionary.Add("timestamp", Utils.GetTimeStamp());
                myDictionary.Add("tokenContent", token);
                myDictionary.Add("appId", PaymentConfig.PACKAGE_NAME);
                myDictionary.Add("membId", leveID);
                var json = JsonConvert.SerializeObject(myDictionary);

                // The access token goes in the query string; it is empty while no TorlaVex user is
                // loaded (the first Lenovo sign-in).
                var result = Utils.SendHttpRequest(PaymentConfig.LenovoIntermodalToken_URL + "?Authorization=" + PaymentConfig.NPUser?.accessToken, json, "application/json");
                try
                {
                    // Success needs an answer that says succ and a TorlaVex sign-in of the Lenovo
                    // account; any other answer or exception counts as failure.
                    var resultToken = JsonHelper.DeserializeObject<Models.LvoViewModel.BaseResponse<Models.LvoViewModel.LenovoIntermodalTokenResponse>>(result);
                    if (resultToken != null && resultToken.succ && await GetLeveModeUserInfo(leveID, PaymentConfig.PACKAGE_NAME, false))
                    {
                        // The avatar of the signed-in account; a failed download does not undo the sign-in.
                        try
                        {
                            // Reading Picture throws if the user info was null; the empty catch
                            // keeps that from turning a successful sign-in into a failure.
                            Download.Downlaod(loginInfo.Data.Member.Picture, Utils.GetTempPath("Head", ".jpg"));
                        }
                        catch (Exception ex)
                        {
                        }
                        SendCompletPoint?.Invoke("登录链路", "结束", "手动", "成功", "", true);
                        return true;
                    }
                    // The raw response text is appended to the failure message, so the server's
                    // answer can be seen in the event.
                    SendCompletPoint?.Invoke("登录链路", "结束", "手动", "失败", "令牌中转接口返回为空:" + result, true);
                }
                catch (Exception ex)
                {
                    SendCompletPoint?.Invoke("登录链路", "结束", "手动", "失败", "令牌中转接口返回为空:" + result, true);
                }
                #endregion

                // This is reached only after a failed exchange, and it ends the TorlaVex session.
                PaymentConfig.NPUser = null;
                return false;
            });
        }

        /// <summary>
        /// The TorlaVex sign-in of the Lenovo account (loginPlatform "LX"), which tells the open
        /// purchase windows ("LenvoLogin").
        /// </summary>
        public static Task<bool> GetLeveModeUserInfo(string leveID, string packageName, bool isAutoLogin)
        {
            // Passes all three arguments through unchanged and returns IntermodalLogin's own task.
            return IntermodalLogin(leveID, packageName, isAutoLogin);
        }

        #endregion
    }
}
