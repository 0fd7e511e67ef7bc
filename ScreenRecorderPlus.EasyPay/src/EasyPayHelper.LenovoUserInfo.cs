/*
 * Fetches the signed-in user's login and membership details from a remote service and stores them
 * in the shared payment configuration. The user ID held by LyUserInfo is sent as a signed JSON
 * request. The reply's user fields are copied into PaymentConfig.NPUser and the IsVip flag. The
 * fake user ID and access token are then saved to a file in the temp folder.
 */
namespace ScreenRecorderPlus.EasyPay
{
    using System;
    using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
    using ScreenRecorderPlus.EasyPay.Configs;
    using ScreenRecorderPlus.EasyPay.Classes;
    using ScreenRecorderPlus.EasyPay.LySDK;
    using Newtonsoft.Json;
    using System.IO;
    using System.Collections.Generic;

    public static partial class EasyPayHelper
    {
        public static bool GetNewLeveModeUserInfo()
        {
            try
            {
                // With no ID there is nothing to look up, so it returns false before any request
                // and leaves NPUser unchanged.
                if (string.IsNullOrEmpty(LyUserInfo.Instance.EvritraID))
                {
                    return false;
                }

                GetThirdPartyLoginInfoParameters getThirdPartyLoginInfoParameters = new GetThirdPartyLoginInfoParameters();
                getThirdPartyLoginInfoParameters.openId = LyUserInfo.Instance.EvritraID;
                getThirdPartyLoginInfoParameters.loginPlatform = "LX";
                getThirdPartyLoginInfoParameters.platformType = "windows";
                getThirdPartyLoginInfoParameters.packageName = PaymentConfig.PACKAGE_NAME;
                // A GUID string is 36 characters, and removing its 4 dashes leaves 32 hex
                // characters, so Substring keeps the whole value.
                getThirdPartyLoginInfoParameters.noncestr = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
                getThirdPartyLoginInfoParameters.timestamp = Utils.GetTimeStamp();

                // The sign is built from the nonce and timestamp assigned just above, so those two
                // must be set before this line.
                getThirdPartyLoginInfoParameters.sign = Utils.GetSign(getThirdPartyLoginInfoParameters.noncestr, getThirdPartyLoginInfoParameters.timestamp, PaymentConfig.KEY);
                getThirdPartyLoginInfoParameters.head = new Head();
                getThirdPartyLoginInfoParameters.head.flavorName = "windows";
                getThirdPartyLoginInfoParameters.head.packagename = PaymentConfig.PACKAGE_NAME;
                getThirdPartyLoginInfoParameters.head.versioncode = PaymentConfig.Lantanex_AUTH_PackageVersionCode;

                string requestStr = JsonConvert.SerializeObject(getThirdPartyLoginInfoParameters);
                // The reply's data is read as dynamic because it may be a plain string instead of
                // a user object.
                dynamic userInfo = JsonConvert.DeserializeObject<TorlaVexLoginInfo>(Utils.SendHttpRequest(PaymentConfig.TORLAVEXLOGINURL, requestStr, "application/json")).data;
                if (userInfo is string)
                {
                    userInfo = null;
                }
                else
                {
                    // The untyped data is turned back into JSON text and parsed again into the
                    // typed user info.
                    userInfo = JsonConvert.DeserializeObject<TorlaVexLoginInfo.TorlaVexUserInfo>(userInfo.ToString());
                }
                // An existing NPUser is reused, so a field the reply does not replace keeps its
                // earlier value, such as functions when the reply has none.
                if (PaymentConfig.NPUser == null)
                {
                    PaymentConfig.NPUser = new TorlaVexUser();
                }
                PaymentConfig.NPUser.realUserId = userInfo.userId;
                PaymentConfig.NPUser.fakeUserId = userInfo.userId;
                PaymentConfig.NPUser.accessToken = userInfo.accessToken;
                PaymentConfig.NPUser.isVip = userInfo.isR;
                PaymentConfig.NPUser.timeExpire = userInfo.timeExpire;
                IsVip = PaymentConfig.NPUser.isVip;

                // A null list leaves any previously stored functions in place.
                if (userInfo.functions != null)
                {
                    PaymentConfig.NPUser.functions = userInfo.functions;
                }
                Dictionary<string, string> user = new Dictionary<string, string>();
                user.Add("fakeUserId", PaymentConfig.NPUser.fakeUserId);
                user.Add("accessToken", PaymentConfig.NPUser.accessToken);
                // The file holds JSON despite its .xml name and is overwritten on each success.
                File.WriteAllText(Path.Combine(Path.GetTempPath(), @"recorderLoginInfo.xml"), JsonConvert.SerializeObject(user));
                return true;
            }
            catch (Exception)
            {
                // Any failure returns false, including reading fields from a null userInfo, and
                // NPUser may already be partly updated by then.
                return false;
            }
        }
    }
}
