using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ScreenRecorderPlus.EasyPay.Classes
{
    /// <summary>
    /// WeChat's web QR sign-in (open.weixin.qq.com qrconnect) without a browser: asks for a code
    /// for the app, then long-polls its state until the user confirms on the phone and WeChat hands
    /// out the authorization code.
    /// </summary>
    public static class WXNestHelp
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// A new sign-in code: its UUID and the text the QR image carries.
        /// </summary>
        public static async Task<WxLoginQrcodeResult> GetLoginQrcodeAsync(WxLoginQrcodeParams parameters)
        {
            string page = await client.GetStringAsync($"https://open.weixin.qq.com/connect/qrconnect?appid={parameters.AppId}&redirect_uri={Uri.EscapeDataString(parameters.RedirectUri)}&response_type=code&scope=snsapi_login&state=STATE");
            string uuid = Regex.Match(page, @"connect/qrcode/([\w\-]+)").Groups[1].Value;
            return new WxLoginQrcodeResult
            {
                UUID = uuid,
                Qrcode = "https://open.weixin.qq.com/connect/confirm?uuid=" + uuid
            };
        }

        /// <summary>
        /// The code's state: 408 not scanned yet, 404 scanned and waiting for the confirmation,
        /// 405 confirmed (with the authorization code), 403 refused, 402 expired.
        /// </summary>
        public static async Task<QueryWxLoginQrcodeStateResult> QueryLoginQrcodeStateAsync(QueryWxLoginQrcodeStateParams parameters)
        {
            try
            {
                string answer = await client.GetStringAsync("https://lp.open.weixin.qq.com/connect/l/qrconnect?uuid=" + parameters.UUID);
                string errcode = Regex.Match(answer, @"wx_errcode=(\d+)").Groups[1].Value;
                QueryWxLoginQrcodeStateResult result = new QueryWxLoginQrcodeStateResult
                {
                    WxCode = Regex.Match(answer, @"wx_code='([^']*)'").Groups[1].Value
                };
                switch (errcode)
                {
                    case "408": result.State = QrcodeState.NotScanned; break;
                    case "404": result.State = QrcodeState.ScannedWait; break;
                    case "405": result.State = QrcodeState.ScannedConfirmed; break;
                    case "403": result.State = QrcodeState.Cancel; break;
                    case "402": result.State = QrcodeState.Expired; break;
                    default: result.State = QrcodeState.Error; break;
                }
                return result;
            }
            catch (HttpRequestException)
            {
                return new QueryWxLoginQrcodeStateResult { State = QrcodeState.Error };
            }
        }
    }

    public class WxLoginQrcodeParams
    {
        public string AppId { get; set; }
        public string RedirectUri { get; set; }
    }

    public class WxLoginQrcodeResult
    {
        public string UUID { get; set; }
        public string Qrcode { get; set; }
    }

    public class QueryWxLoginQrcodeStateParams
    {
        public string UUID { get; set; }
    }

    public class QueryWxLoginQrcodeStateResult
    {
        public QrcodeState State { get; set; }
        public string WxCode { get; set; }
    }
}
