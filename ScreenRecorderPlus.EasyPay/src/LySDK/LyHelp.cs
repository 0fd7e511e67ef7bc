/*
 * Holds the Lenovo service settings as mutable static fields, declares the native login entry
 * points of LYSDK2.dll, builds the REST endpoint URLs and checks the current login. The URL
 * properties are recomputed from DomainUrl on every read, so reassigning DomainUrl moves all of
 * them at once. VerifyLoginStatus reads the status through the native library and reduces the JSON
 * it returns to a yes or no. BaseModel, CreatePaymentModel and LoginParamJsonModel read MchId,
 * AppId, Key or LenovoRealm when they are constructed, so a later reassignment only affects
 * objects created afterwards.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ScreenRecorderPlus.EasyPay.LySDK
{
    /// <summary>
    /// 联想排行榜工具类
    /// </summary>
    public  class LyHelp
    {
        /// <summary>
        /// 联想的服务器域名
        /// </summary>
        public static string DomainUrl = @"https://cloud-rest.lenovomm.com/";

        /// <summary>
        /// 请求联想的注册域名
        /// </summary>
        public static string LenovoRealm = @"pcapp.lenovomm.com";

        /// <summary>
        /// 联想的请求Id
        /// </summary>
        public static string MchId = "YOUR_LENOVO_MCH_ID";
        /// <summary>
        /// 联想的APPid
        /// </summary>
        public static string AppId = "YOUR_LENOVO_APP_ID";
        /// <summary>
        /// 联想的应用秘钥
        /// </summary>
        public static string Key = "YOUR_LENOVO_PRIVATE_KEY";

        /// <summary>
        /// The library is loaded on the first call to any of these imports, and a missing library
        /// surfaces as DllNotFoundException from that call. The callback delegates passed to
        /// LidInit are marshalled as function pointers, so the caller must keep those delegate
        /// instances referenced for as long as the native side may invoke them, or the garbage
        /// collector can reclaim them.
        /// </summary>
        [DllImport("LYSDK\\LYSDK2.dll", CallingConvention = CallingConvention.Cdecl)]
        //初始化接口
        public static extern int LYSDK_LidInit(String appInfo, LYSDK_LOGIN_CALLBACK login_listener, LYSDK_LOGOUT_CALLBACK logout_listener);
        //回调定义,使用64位名称
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public delegate void LYSDK_LOGIN_CALLBACK(StringBuilder loginInfo);//64位
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public delegate void LYSDK_LOGOUT_CALLBACK(int errorCode);//64位
                                                                 
                                                                 //获取当前登录状态
        [DllImport("LYSDK\\LYSDK2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int LYSDK_LidGetLoginStatus(StringBuilder loginInfo, int bufLen);            
                                                                                                          //发起登录操作，此方法是异步方法
        [DllImport("LYSDK\\LYSDK2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int LYSDK_LidLogin(IntPtr hwndParent = default);                             
                                                                                                          //登出接口，此方法是异步方法
        [DllImport("LYSDK\\LYSDK2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int LYSDK_LidLogout();                                                       //登出接口，此方法是异步方法
                                                                                                          //关闭接口
        [DllImport("LYSDK\\LYSDK2.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int LYSDK_LidClose();                                                        //程序结束时释放资源调用

        /// <summary>
        /// 生成订单的URL
        /// </summary>
        public static string CreatePaymentUrl
        {
            get => DomainUrl + @"cloud-intermodal-core/api/v1/pay/trade";
        }

        /// <summary>
        /// 联想退款的URL
        /// </summary>
        public static string RequestRefundUrl
        {
            get => DomainUrl + @"cloud-intermodal-core/api/v1/pay/refund";
        }

        /// <summary>
        /// 联想获取lenovoId的URL
        /// </summary>
        public static string GetLenovoIDUrl
        {
            get => DomainUrl + @"cloud-intermodal-core/api/v1/oauth/token";
        }

        /// <summary>
        /// 获取EvritraID的URL: the same token exchange, under the name of another version
        /// </summary>
        public static string GetEvritraIDUrl => GetLenovoIDUrl;

        /// <summary>
        /// The realm header of the EvritraID request
        /// </summary>
        public static string EvritraRealm => LenovoRealm;


        /// <summary>
        /// 验证登录状态
        /// </summary>
        public static bool VerifyLoginStatus()
        {

            bool loginResult;
            try
            {
                // The same capacity, 1024, is passed as bufLen so the native side knows how many
                // characters it may write into the builder.
                StringBuilder loginResultBuilder = new StringBuilder(1024);
                int res = LyHelp.LYSDK_LidGetLoginStatus(loginResultBuilder, 1024);
                if (res != 0)
                {
                    return false;
                }
                var jobject = Newtonsoft.Json.Linq.JObject.Parse(loginResultBuilder.ToString());
                string token = jobject["loginInfo"]?["token"]?.ToString();
                // A JSON boolean becomes True or False through ToString, and bool.Parse accepts
                // either; a missing loginstatus yields null, which makes bool.Parse throw and ends
                // in the catch as false.
                bool loginstatus = bool.Parse(jobject["loginInfo"]?["loginstatus"]?.ToString());
                // Example: {"loginInfo":{"token":"abc","loginstatus":true}} returns true, while an
                // empty token, a token of the literal text null, or loginstatus false each return
                // false.
                if (string.IsNullOrEmpty(token) || token.Equals("null") || loginstatus == false)
                {
                    return false;
                }
                return true;
            }
            catch (Exception exception)
            {
                return false;
            }
        }


    }
}
