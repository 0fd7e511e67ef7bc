/*
 * Drives a WeChat official account scan login. CreateRequestOATicketData builds a signed JSON
 * request carrying the current scene string, and GetOATicketAsync exchanges that request for a
 * ticket. LoginByWechatPublishAccountAsync asks for the scan status and yields the openId once one
 * is present. Both calls post through one HttpClient shared for the process and judge the reply
 * with IsResultOK. ChangeTicketSceneStr replaces the scene string, so only requests built
 * afterwards carry the new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ScreenRecorderPlus.EasyPay.Configs;

namespace ScreenRecorderPlus.EasyPay.Tool
{
    public class TradeHelper
    {
        private static readonly HttpClient PublishAccountDomainClient = new HttpClient
        {
            BaseAddress = new Uri(PaymentConfig.PUBLICACCOUNTURL)
        };

        /// <summary>
        /// A 32-character hex GUID, created once per process and kept until ChangeTicketSceneStr or
        /// the setter replaces it.
        /// </summary>
        private static string ticket_sceneStr = Guid.NewGuid().ToString("N");

        private static string ConnectKeyValues<TValue>(IDictionary<string, TValue> keyValues)
        {
            var sb = new StringBuilder();
            foreach (var keyValue in keyValues)
            {
                if (keyValue.Value != null)
                {
                    sb.Append($"{keyValue.Key}={keyValue.Value}&");
                }
            }

            // For entries a=1, b=null and c=x the loop builds a=1&c=x&, because null values are
            // skipped, and this removes the last ampersand to give a=1&c=x.
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        private static string CreateMD5Sign<TValue>(IDictionary<string, TValue> keyValues)
        {
            var wxPayData = Encoding.UTF8.GetBytes(ConnectKeyValues(keyValues));

            using (var md5 = new MD5CryptoServiceProvider())
            {
                wxPayData = md5.ComputeHash(wxPayData);
                md5.Clear();

                var sb = new StringBuilder();
                // Each of the 16 hash bytes becomes two lowercase hex digits, such as 0x0F
                // becoming 0f, and the 32-character result is then upper-cased.
                Array.ForEach(wxPayData, b => sb.Append(b.ToString("x2")));

                return sb.ToString().ToUpper();
            }
        }


        public static string Ticket_sceneStr { get => ticket_sceneStr; set => ticket_sceneStr = value; }

        public static void ChangeTicketSceneStr()
        {
            Ticket_sceneStr = Guid.NewGuid().ToString("N");
        }

        public static string CreateRequestOATicketData()
        {
            var dictionary = new Dictionary<string, object>
            {
                { "noncestr", Guid.NewGuid().ToString("N")},
                { "timestamp", DateTimeOffset.Now.ToUnixTimeSeconds().ToString() },
                { "key", PaymentConfig.KEY }
            };
            // The sign covers only noncestr, timestamp and key; packageName and sceneStr are added
            // after signing, and key is removed so it is never serialized into the request.
            dictionary.Add("sign", CreateMD5Sign(dictionary));
            dictionary.Add("packageName", PaymentConfig.PACKAGE_NAME);
            dictionary.Add("sceneStr", Ticket_sceneStr);
            dictionary.Remove("key");
            return JsonConvert.SerializeObject(dictionary);
        }

        public static async Task<string> GetOATicketAsync(string ticketInfo)
        {
            // The leading slash makes the path resolve against the root of the base address,
            // replacing any path the base URI carries.
            var response = await PublishAccountDomainClient.PostAsync("/account/api/wx/officialAccount/ticket",new StringContent(ticketInfo));
            var result = await response.Content.ReadAsStringAsync();
            if (IsResultOK(result))
            {
                return (string)JObject.Parse(result)["data"];
            }

            return null;
        }

        public static async Task<string> LoginByWechatPublishAccountAsync(string ticketInfo)
        {
            var response = await PublishAccountDomainClient.PostAsync("/account/api/wx/officialAccount/scanStatus",new StringContent(ticketInfo));
            var result = await response.Content.ReadAsStringAsync();
            if (IsResultOK(result))
            {
                var openId = (string)JObject.Parse(result)["data"]?["openId"];
                if (!string.IsNullOrWhiteSpace(openId))
                {
                    return openId;
                }
            }

            return null;
        }

        private static bool IsResultOK(string result)
        {
            if (string.IsNullOrWhiteSpace(result))
            {
                return false;
            }

            var jobject = JObject.Parse(result);
            // The check searches the raw text, so a reply mentioning succ is judged by its succ
            // field, and a reply without that text counts as success; for example {"succ":false}
            // gives false and {"data":"t"} gives true.
            if (result.Contains("succ"))
            {
                return (bool)jobject["succ"];
            }
            else
            {
                return true;
            }

        }
    }
}
