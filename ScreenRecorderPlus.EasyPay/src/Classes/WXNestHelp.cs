/*
 * Signs in to WeChat by QR code using two plain HTTP calls. GetLoginQrcodeAsync reads the
 * qrconnect page, takes the code's uuid from its image path and builds the confirm URL to draw as
 * a QR code. The caller then polls QueryLoginQrcodeStateAsync with that uuid. Each poll maps the
 * answer's wx_errcode to a QrcodeState and passes on any wx_code. The Wx and Query classes only
 * carry these inputs and results.
 */
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ScreenRecorderPlus.EasyPay.Classes
{
    public class WxLoginQrcodeParams
    {
        public string AppId { get; set; }
        public string RedirectUri { get; set; }
    }

    public class WxLoginQrcodeResult
    {
        public string UUID { get; set; }
        /// <summary>The text the sign-in QR code carries.</summary>
        public string Qrcode { get; set; }
    }

    public class QueryWxLoginQrcodeStateParams
    {
        public string UUID { get; set; }
    }

    public class QueryWxLoginQrcodeStateResult
    {
        public QrcodeState State { get; set; }
        /// <summary>The authorization code once the user confirmed.</summary>
        public string WxCode { get; set; }
    }

    /// <summary>
    /// WeChat website sign-in by QR code, without a browser: the qrconnect page names the uuid of the
    /// code, and the long-poll answers its state ("window.wx_errcode=408;window.wx_code='';").
    /// </summary>
    public static class WXNestHelp
    {
        /// <summary>
        /// Both calls share this one client; the 30-second timeout bounds each long-poll.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public static async Task<WxLoginQrcodeResult> GetLoginQrcodeAsync(WxLoginQrcodeParams parameters)
        {
            // The app id and redirect URI are escaped into the query string.
            string page = await client.GetStringAsync("http://open.weixin.qq.com/connect/qrconnect?appid=" + Uri.EscapeDataString(parameters.AppId)
                + "&redirect_uri=" + Uri.EscapeDataString(parameters.RedirectUri) + "&response_type=code&scope=snsapi_login&state=STATE");
            // With no match, Groups[1].Value is an empty string, so UUID comes back empty and no
            // exception is raised.
            string uuid = Regex.Match(page, @"/connect/qrcode/([\w-]+)").Groups[1].Value;
            return new WxLoginQrcodeResult { UUID = uuid, Qrcode = "https://open.weixin.qq.com/connect/confirm?uuid=" + uuid };
        }

        public static async Task<QueryWxLoginQrcodeStateResult> QueryLoginQrcodeStateAsync(QueryWxLoginQrcodeStateParams parameters)
        {
            try
            {
                string answer = await client.GetStringAsync("http://lp.open.weixin.qq.com/connect/l/qrconnect?uuid=" + Uri.EscapeDataString(parameters.UUID));
                string errcode = Regex.Match(answer, @"wx_errcode=(\d+)").Groups[1].Value;
                string code = Regex.Match(answer, @"wx_code='([^']*)'").Groups[1].Value;
                QrcodeState state;
                switch (errcode)
                {
                    case "408": state = QrcodeState.NotScanned; break;
                    case "404": state = QrcodeState.ScannedWait; break;
                    // "wx_errcode=405;wx_code='abc'" yields ScannedConfirmed with WxCode "abc";
                    // 405 with an empty code yields ScannedSuccess.
                    case "405": state = string.IsNullOrEmpty(code) ? QrcodeState.ScannedSuccess : QrcodeState.ScannedConfirmed; break;
                    case "402": state = QrcodeState.Expired; break;
                    case "403": state = QrcodeState.Cancel; break;
                    // An answer with no errcode gives an empty string, which lands here.
                    default: state = QrcodeState.Error; break;
                }
                return new QueryWxLoginQrcodeStateResult { State = state, WxCode = code };
            }
            catch (Exception)
            {
                // Any failure, a timeout included, is reported as Error, with WxCode left null.
                return new QueryWxLoginQrcodeStateResult { State = QrcodeState.Error };
            }
        }
    }
}
