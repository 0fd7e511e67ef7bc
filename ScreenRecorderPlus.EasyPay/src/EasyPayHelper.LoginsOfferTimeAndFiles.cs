/*
 * Signs users in through several routes, records their VIP state and works out how long an offer
 * lasts, keeping some of that state in local files. The third-party and WeChat official-account
 * logins send requests to the same login URL. They fill the shared PaymentConfig.NPUser object and
 * cache parts of the reply as JSON in the temp folder. The Microsoft Store check sets IsVip from
 * the subscription state instead. The time helpers turn configured end times into remaining spans,
 * and the file helpers build paths under a per-platform AppData root where the offer anchor file
 * lives.
 */
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.Microsoft;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.EasyPay.Tool;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace ScreenRecorderPlus.EasyPay
{
    public static partial class EasyPayHelper
    {
        /// <summary>
        /// Returns true only when the whole request, parse and store sequence finishes. Any
        /// exception, including one from a reply without user data, sends a failure point and
        /// returns false.
        /// </summary>
        public static bool GetLeveModeInfo(string leveID, string packageName) // PackageName
        {
            try
            {
                // An empty ID stops here without sending any completion point.
                if (string.IsNullOrEmpty(leveID))
                {
                    return false;
                }
                GetThirdPartyLoginInfoParameters getThirdPartyLoginInfoParameters = new GetThirdPartyLoginInfoParameters();
                getThirdPartyLoginInfoParameters.openId = leveID;
                getThirdPartyLoginInfoParameters.loginPlatform = "LX";
                getThirdPartyLoginInfoParameters.platformType = "windows";
                getThirdPartyLoginInfoParameters.packageName = packageName;
                // A GUID without dashes is exactly 32 hex characters, so the Substring keeps all
                // of it as the nonce.
                getThirdPartyLoginInfoParameters.noncestr = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
                getThirdPartyLoginInfoParameters.timestamp = Utils.GetTimeStamp();
                // The signature covers only the nonce, the timestamp and the configured key, so it
                // must be computed after both are set.
                getThirdPartyLoginInfoParameters.sign = Utils.GetSign(
                    getThirdPartyLoginInfoParameters.noncestr,
                    getThirdPartyLoginInfoParameters.timestamp,
                    PaymentConfig.KEY);
                getThirdPartyLoginInfoParameters.head = new Head();
                getThirdPartyLoginInfoParameters.head.flavorName = "windows";
                getThirdPartyLoginInfoParameters.head.packagename = packageName;
                getThirdPartyLoginInfoParameters.head.versioncode = PaymentConfig.Lantanex_AUTH_PackageVersionCode;
                string requestData = Newtonsoft.Json.JsonConvert.SerializeObject(getThirdPartyLoginInfoParameters);
                // The data field is read dynamically because the server can return either a string
                // or a user object in it.
                dynamic result = Newtonsoft.Json.JsonConvert.DeserializeObject<TorlaVexLoginInfo>(Utils.SendHttpRequest(PaymentConfig.TORLAVEXLOGINURL, requestData, "application/json")).data;
                // A string in data means there is no user. Nulling result makes the member access
                // below throw, which sends the call to the failure branch.
                if (result is string)
                {
                    result = null;
                }
                else
                {
                    // The object form is re-serialised and parsed into the typed user info so its
                    // fields can be read.
                    result = Newtonsoft.Json.JsonConvert.DeserializeObject<TorlaVexLoginInfo.TorlaVexUserInfo>(result.ToString());
                }
                if (PaymentConfig.NPUser == null)
                {
                    // An existing NPUser is updated in place rather than replaced, so fields this
                    // method does not set keep their earlier values.
                    PaymentConfig.NPUser = new TorlaVexUser();
                }
                PaymentConfig.NPUser.realUserId = (string)result.userId;
                PaymentConfig.NPUser.fakeUserId = (string)result.userId;
                PaymentConfig.NPUser.accessToken = (string)result.accessToken;
                PaymentConfig.NPUser.isVip = (bool)result.isR;
                isVip = (bool)result.isR;
                // Functions are only overwritten when the server sends them, so an earlier list
                // survives a reply without one.
                if (result.functions != null)
                {
                    PaymentConfig.NPUser.functions = (Dictionary<string, string>[])result.functions;
                }
                // Listeners are notified after the VIP flag is set but before timeExpire is
                // written, so a handler reading timeExpire sees the previous value.
                VipStatusChanged?.Invoke();
                PaymentConfig.NPUser.timeExpire = (string)result.timeExpire;
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("fakeUserId", PaymentConfig.NPUser.fakeUserId);
                dic.Add("accessToken", PaymentConfig.NPUser.accessToken);
                // Only the user ID and token are cached, overwriting any earlier temp file of the
                // same name.
                File.WriteAllText(Path.Combine(Path.GetTempPath(), "recorderLoginInfo.xml"), Newtonsoft.Json.JsonConvert.SerializeObject(dic));

                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>("1", "LenvoLogin");
                SendCompletPoint?.Invoke("登录链路", "结束", "手动", "成功", "", true);
                return true;
            }
            catch (Exception ex)
            {
                // The report itself is wrapped so that a failing handler cannot stop the method
                // from returning false.
                try
                {
                    SendCompletPoint?.Invoke("登录链路", "结束", "手动", "失败", ex.Message, true);
                }
                catch (Exception)
                {
                }
                return false;
            }
        }
        /// <summary>
        /// 微信登录 微信公众号登录
        /// </summary>
        /// <param name="ticketInfo"></param>
        /// <returns></returns>
        public static async Task<TorlaVexUser> LoginByWechatOAAsync(String ticketInfo)
        {
            // An empty or whitespace user ID from the ticket exchange skips the user lookup and
            // yields null.
            string userid = await ScreenRecorderPlus.EasyPay.Tool.TradeHelper.LoginByWechatPublishAccountAsync(ticketInfo);
            if (!string.IsNullOrWhiteSpace(userid))
            {
                if (await GetWXPublishAccountUserInfo(userid))
                {
                    return PaymentConfig.NPUser;

                }
            }
            return null;
        }
        /// <summary>
        /// 获取微信公众号用户信息
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static async Task<bool> GetWXPublishAccountUserInfo(string userID)
        {
            // The same ID is sent as both openId and unionId.
            return GetwxPublishAccountUserInfo(new WechatUserInfoModel
            {
                openId = userID,
                unionId = userID
            });
        }
        /// <summary>
        /// 请求获取微信公众号登录获取的用户信息
        /// </summary>
        /// <param name="requestBaseModel"></param>
        /// <returns></returns>
        public static bool GetwxPublishAccountUserInfo(WechatUserInfoModel requestBaseModel)
        {
            var request = new RestSharp.RestRequest(PaymentConfig.TORLAVEXLOGINURL, RestSharp.Method.POST, RestSharp.DataFormat.Json);
            request.AddJsonBody(requestBaseModel);
            // The call runs on the shared restClient and blocks until the reply arrives.
            var response = restClient.Post<LantanexWrapUserInfoJsonModel>(request);
            if (IsResultOK<LantanexWrapUserInfoJsonModel>(response))
            {
                LantanexWrapUserInfoJsonModel rawWrapUserInfo = response.Data;
                string fakeUserId = rawWrapUserInfo.data.userId;
                bool isVip = rawWrapUserInfo.data.isR;
                int? vipType = rawWrapUserInfo.data.vipType;

                string timeExpire = string.Empty;
                // An expiry that cannot be parsed leaves timeExpire empty. A parsed one keeps only
                // the date part, formatted as year-month-day.
                if (DateTime.TryParse(rawWrapUserInfo.data.timeExpire, out DateTime resultTime))
                {
                    timeExpire = resultTime.ToString("yyyy-MM-dd");
                }

                if (isVip)
                {
                    IsVip = true;
                }
                else
                {
                    IsVip = false;
                }
                // Unlike the third-party login, this replaces NPUser with a new object, so fields
                // not listed here are reset to their defaults.
                PaymentConfig.NPUser = new TorlaVexUser()
                {
                    realUserId = fakeUserId,
                    fakeUserId = fakeUserId,
                    userId = requestBaseModel.openId,
                    userIdToken = requestBaseModel.openId,
                    accessToken = rawWrapUserInfo.data.accessToken,
                    isVip = isVip,
                    vipType = vipType,
                    timeExpire = timeExpire,
                };
                // The full data object from the reply, token included, is written to the temp
                // cache file named in the config.
                File.WriteAllText(Path.Combine(Path.GetTempPath(), PaymentConfig.QHLy_CacheFileName), Newtonsoft.Json.JsonConvert.SerializeObject(rawWrapUserInfo.data));
                return true;
            }
            return false;
        }
        /// <summary>
        /// Loading and initialising the Store user can fail silently, but the finally block still
        /// re-checks the subscription, so IsVip is always reassigned.
        /// </summary>
        public static async Task CheckMircoSoftVipState()
        {
            try
            {
                //MS会员用户信息
                PaymentConfig.msUserInfo = await Classes.Microsoft.StoreHelper.InitializeUserInfoAsync();
                Classes.Microsoft.StoreHelper.InitStoreServices(PaymentConfig.msUserInfo);
            }
            catch (Exception)
            {
            }
            finally
            {
                // VIP only while the newest add-on licence of the Store is active.
                IsVip = await Classes.Microsoft.StoreHelper.CheckUserSubscribesStatus() != null;
            }
        }

        /// <summary>
        /// Both times must hold six dash-separated integers: year, month, day, hour, minute,
        /// second. Any missing part, bad number or invalid date returns a zero span. An end time
        /// already past gives a negative span.
        /// </summary>
        public static TimeSpan SetConfigTimeSpan()
        {
            try
            {
                string[] startAry = ActiveModel.StartTime.Split('-');
                //结束时间
                string[] endAry = ActiveModel.Endtime.Split('-');
                DateTime startTime = new DateTime(int.Parse(startAry[0]), int.Parse(startAry[1]), int.Parse(startAry[2]), int.Parse(startAry[3]), int.Parse(startAry[4]), int.Parse(startAry[5]));
                DateTime endTime = new DateTime(int.Parse(endAry[0]), int.Parse(endAry[1]), int.Parse(endAry[2]), int.Parse(endAry[3]), int.Parse(endAry[4]), int.Parse(endAry[5]));
                TimeSpan timeRemaining = endTime - DateTime.Now;
                return timeRemaining;
            }
            catch (Exception)
            {

                TimeSpan timeRemaining = new TimeSpan(0);
                return timeRemaining;
            }

        }
        /// <summary>
        /// Measured against local time, so endTime should also be local, or the span is off by the
        /// UTC offset.
        /// </summary>
        public static TimeSpan SetLevenoUniConfigTimeSpan(DateTime endTime)
        {
            TimeSpan timeRemaining = endTime - DateTime.Now;
            return timeRemaining;
        }
        #region 计算活动剩余时间
        /// <summary>
        /// 从本地txt文件获取活动时间
        /// </summary>
        public static void SetNewTimeSpan()
        {
            try
            {
                // Runs only after the remaining time has gone negative, which starts a rolling
                // 24-hour window anchored in a local file.
                if (PaymentConfig.TimeRemaining < new TimeSpan(0))
                {
                    #region 时间重新定义逻辑，采用用户本地电脑文件缓存修改时间值的方式，已当下时间24小时为一个阶段
                    string currentTimeFullPath = CreatUserRoleFilePath("CurrentTime.txt", "CurrentTimeFile");
                    long nowTimeUnixSecondTimestamp = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
                    int intervalUnitSecond = 24 * 60 * 60;
                    long currentRetainTimeSpan = 0;
                    // A missing file, an empty file or a stale stored value all reset the anchor
                    // to the current UTC Unix time and rewrite the file.
                    if (!File.Exists(currentTimeFullPath))
                    {
                        currentRetainTimeSpan = nowTimeUnixSecondTimestamp;
                        string txtConteng = currentRetainTimeSpan.ToString();
                        TxtFileOverwrite(currentTimeFullPath, txtConteng);
                    }
                    else
                    {
                        string currentTime = File.ReadAllText(currentTimeFullPath, Encoding.UTF8);
                        if (!string.IsNullOrEmpty(currentTime))
                        {
                            currentRetainTimeSpan = int.Parse(currentTime);
                            //超过或者等于24小时就重置时长
                            if ((nowTimeUnixSecondTimestamp - currentRetainTimeSpan) > intervalUnitSecond)
                            {
                                currentRetainTimeSpan = nowTimeUnixSecondTimestamp;
                                string txtConteng = currentRetainTimeSpan.ToString();
                                TxtFileOverwrite(currentTimeFullPath, txtConteng);
                            }
                        }
                        else
                        {
                            currentRetainTimeSpan = nowTimeUnixSecondTimestamp;
                            string txtConteng = currentRetainTimeSpan.ToString();
                            TxtFileOverwrite(currentTimeFullPath, txtConteng);
                        }
                    }
                    PaymentConfig.TimeRemaining = new TimeSpan(currentRetainTimeSpan + intervalUnitSecond);
                    // The retain time is built as local epoch plus the anchor seconds, so it is
                    // the anchor moment shown in local time.
                    DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1)); //当地时区
                    var dt = dtStart.AddSeconds(currentRetainTimeSpan);
                    PaymentConfig.RetainDateTime = dt;
                    #endregion
                }
            }
            catch (Exception)
            {
            }

        }
        #endregion
        #region 文件处理

        public static string CreatTempVideoFilePath(string fileName, string directFullPath)
        {
            //录制保存的文件都放到这个地方
            return Path.Combine(directFullPath, fileName);
        }
        /// <summary>
        /// The directory is created even when fileName is empty, in which case an empty string is
        /// returned instead of a path.
        /// </summary>
        public static string CreatUserRoleFilePath(string fileName, string directoryName)
        {
            string directFullPath = CreateFileDirectoryIfNeed(directoryName);
            if (string.IsNullOrEmpty(fileName))
            {
                return "";
            }
            return Path.Combine(directFullPath, fileName);
        }

        public static string CreateFileDirectoryIfNeed(string directoryName)
        {
            // Without a directory name the root folder itself is the one ensured and returned.
            string rootFolder = GetRootFolder();
            if (!string.IsNullOrEmpty(directoryName))
            {
                rootFolder = Path.Combine(rootFolder, directoryName);
            }
            if (!Directory.Exists(rootFolder))
            {
                Directory.CreateDirectory(rootFolder);
            }
            return rootFolder;
        }

        public static string GetRootFolder()
        {
            // Both intermodal platforms share the ScreenRecorderLeClient folder. Every other
            // platform uses ScreenRecorderPlus.
            if (PaymentConfig.ServicesPlatform == PayServicesPlatform.EvritraIntermodal)
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ScreenRecorderLeClient");
            }
            else if (PaymentConfig.ServicesPlatform == PayServicesPlatform.FenvitorIntermodal)
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ScreenRecorderLeClient");
            }
            else
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ScreenRecorderPlus");
            }
        }
        public static void TxtFileOverwrite(string filePath, string txtConteng)
        {
            // FileMode.Create truncates an existing file, so the text replaces the whole old
            // content.
            FileStream fs1 = new FileStream(filePath, FileMode.Create);
            // The anchor file holds only digits, so writing with the default encoding and reading
            // it back as UTF-8 give the same text.
            byte[] data = Encoding.Default.GetBytes(txtConteng);//将字符串转换为字节数组
            fs1.Write(data, 0, data.Length);//将字节数组写入文件
            fs1.Flush();
            fs1.Close();
        }
        #endregion
    }
}
