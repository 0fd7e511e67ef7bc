using System;
using System.IO;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.LySDK;

namespace ScreenRecorderPlus.EasyPay.Configs
{
    /// <summary>
    /// Payment settings: the platform the build is sold on, package data, keys and the pay/account
    /// server URLs, and the state of the signed-in user.
    /// </summary>
    public static class PaymentConfig
    {
        /// <summary>Set by the program's start before the main window opens.</summary>
        public static PayServicesPlatform ServicesPlatform { get; set; }

        /// <summary>Every platform but the Microsoft Store sells through the TorlaVex pay server.</summary>
        public static bool IsTorlavexService => ServicesPlatform != PayServicesPlatform.MicrosoftStore;

        /// <summary>The Lenovo intermodal build signs in and pays through the Lenovo SDK.</summary>
        public static bool IsLenovoLYMode => ServicesPlatform == PayServicesPlatform.LenovoIntermodal;

        /// <summary>The "Recorder Master" edition of the product (its own logo and price ids).</summary>
        public static bool IsRecorderMaster { get; set; }

        public static string PACKAGE_NAME { get; set; } = "com.screenrecorderplus.windows";
        public static string Lantanex_AUTH_PackageVersionCode { get; set; } = "1.0.0.0";
        public static string Lantanex_ChannelName => Classes.Utils.GetDescription(ServicesPlatform);
        public static string KEY { get; set; } = "YOUR_TORLAVEX_KEY";

        public static string WECHATAPPID { get; set; } = "YOUR_WECHAT_APP_ID";
        public static string WECHATSECRET { get; set; } = "YOUR_WECHAT_SECRET";
        public static string WECHATPAYAPPID { get; set; } = "YOUR_WECHAT_PAY_APP_ID";
        public static string ALIAPPID { get; set; } = "YOUR_ALIPAY_APP_ID";
        public static string WECHATREDIRECTURL { get; set; } = "https://www.vendor-apps.example/";
        public static string ALIREDIRECTURL { get; set; } = "https://pay.vendor-apps.example/appPay/api/authorize/callback/alipay";

        private const string PayServer = "http://pay.vendorapps.example/appPay/api/";
        public static string TOKEN_URL { get; set; } = PayServer + "user/info/tokenLogin";
        public static string TORLAVEXLOGINURL { get; set; } = PayServer + "user/info/thirdPartyLogin";
        public static string GETPRICEURL { get; set; } = PayServer + "product/getProducts";
        public static string WECHATQRURL { get; set; } = PayServer + "wechat/pay/nativeOrder";
        public static string ALIPAYQRURL { get; set; } = PayServer + "alipay/pay/precreate";
        public static string ALIPAYSIGNURL { get; set; } = PayServer + "alipay/pay/sign";
        public static string REDUCENumber_URL { get; set; } = PayServer + "user/function/reduceNumber";
        public static string GETUSERORDERSURL { get; set; } = PayServer + "user/info/getUserOrders";
        public static string ACCOUNT_CANCELLATIONURL { get; set; } = PayServer + "user/info/cancellation";
        public static string LenovoIntermodalToken_URL { get; set; } = PayServer + "lenovo/token";
        public static string WECHATLOGINURL { get; set; } = "http://open.weixin.qq.com/sns/oauth2/access_token";
        public static string CreatePaymentUrl => LyHelp.CreatePaymentUrl;
        /// <summary>The WeChat official-account ticket server (360 build sign-in).</summary>
        public static string PUBLICACCOUNTURL { get; set; } = "http://publicaccount.example";
        /// <summary>The server the 360 build reports its orders to.</summary>
        public static string QH360ORDERURL { get; set; } = "http://pay.example";

        private static TorlaVexUser npUser;

        /// <summary>The signed-in TorlaVex user, or null. Signing in or out raises EasyPayHelper.LoginStatusChanged.</summary>
        public static TorlaVexUser NPUser
        {
            get { return npUser; }
            set
            {
                bool changed = (npUser == null) != (value == null);
                npUser = value;
                if (changed)
                {
                    EasyPayHelper.LoginStatusChanged?.Invoke();
                }
            }
        }

        /// <summary>The Windows user of the Microsoft Store build.</summary>
        public static Windows.System.User msUserInfo { get; set; }

        /// <summary>"wechat", "alipay" or "Lenovo": the payment the open QR code belongs to.</summary>
        public static string SelectedPayment { get; set; }

        /// <summary>The trade number of the last order created.</summary>
        public static string OrderNumber { get; set; }

        /// <summary>The session file in %TEMP% that the logins write and the start-up restore reads.</summary>
        public static string QHLy_CacheFileName { get; set; } = "recorderLoginInfo.xml";

        /// <summary>The program's settings file (SettingConfig.json, written by Core); its creation time starts the one-day offer.</summary>
        public static string newConfigPath => Path.Combine(EasyPayHelper.GetRootFolder(), "SettingConfig.json");

        /// <summary>Where older versions kept the settings file.</summary>
        public static string oldConfigPath => Path.Combine(EasyPayHelper.GetRootFolder(), "config.json");

        /// <summary>Time left of the limited-time offer.</summary>
        public static TimeSpan TimeRemaining { get; set; }

        /// <summary>Start of the current retention-offer period.</summary>
        public static DateTime RetainDateTime { get; set; }

        /// <summary>"Do not show again" of the Microsoft Store offer windows.</summary>
        public static bool noLongerDisplay { get; set; }
    }
}
