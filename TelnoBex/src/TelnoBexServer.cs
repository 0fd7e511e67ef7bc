/*
 * Each report method fills a model and hands Post an event name plus key and value extras: the
 * launch model for app_launch, and EventParamModel for every other event. Post numbers the event
 * twice, once per event name and once across all names. It then merges the model, event name,
 * factory_guid and extras into one flat JSON object. Counters and first-launch times live only in
 * this instance's memory; concurrent dictionaries and Interlocked give parallel calls distinct
 * numbers. A failed post throws back to the caller of the report method, whether from its status
 * or its timeout.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using TelnoBex.Interface;
using TelnoBex.MsgModels;

namespace TelnoBex
{
    /// <summary>
    /// The service side of the analytics pipe: each call becomes its event model, numbered and stamped with
    /// the user, and is posted as JSON to the analytics endpoint before the call returns.
    /// </summary>
    public class TelnoBexServer : ITelnoBexServer
    {
        /// <summary>The analytics endpoint (a setting).</summary>
        public static string AnalyticsUrl { get; set; } = "http://analytics.vendorapps.example/telnobex/events";

        /// <summary>
        /// A post taking longer than 10 seconds is cancelled and throws.
        /// </summary>
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        /// <summary>
        /// MD5 of the machine and account name as 32 lowercase hex digits: the same pair always
        /// gives the same id, and the names themselves are not sent.
        /// </summary>
        private static readonly string userId = string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "\\" + Environment.UserName)).Select(b => b.ToString("x2")));
        /// <summary>
        /// Keyed by event name; the counts start again at 1 when the process restarts.
        /// </summary>
        private readonly ConcurrentDictionary<string, long> serialNos = new ConcurrentDictionary<string, long>();
        /// <summary>
        /// Keyed by factory_guid; the first app_launch seen for a guid fixes its time, and later
        /// launches reuse it.
        /// </summary>
        private readonly ConcurrentDictionary<string, long> firstLaunches = new ConcurrentDictionary<string, long>();
        private long totalCount;

        public void ReportAppLaunch(string factory_guid, string appName, string appVersion, string channelName, long firstInstall, long lastUpdate, string dbFolderName, bool isVip)
        {
            var model = new WMLaunchEventParamModel
            {
                FirstLauch = firstLaunches.GetOrAdd(factory_guid, _ => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()),
                FirstInstall = firstInstall,
                LastUpdate = lastUpdate,
            };
            Post("app_launch", factory_guid, model, ("app_name", appName), ("app_version", appVersion), ("channel", channelName), ("db_folder", dbFolderName), ("is_vip", isVip));
        }

        public void ReportPageLoad(string factory_guid, string pageName)
        {
            Post("page_load", factory_guid, new EventParamModel(), ("page_name", pageName));
        }

        public void ReportPurchase(string factory_guid, string category, int amount, string unit, string channel, string orderNo, bool suc, string purchaseSource)
        {
            Post("purchase", factory_guid, new EventParamModel(), ("category", category), ("amount", amount), ("unit", unit), ("channel", channel),
                ("order_no", orderNo), ("suc", suc), ("purchase_source", purchaseSource));
        }

        public void ReportException(string factory_guid, string exception)
        {
            Post("exception", factory_guid, new EventParamModel(), ("exception", exception));
        }

        public void ReportOldRecords(string factory_guid)
        {
            Post("old_records", factory_guid, new EventParamModel());
        }

        public void ReportHeartBeat(string factory_guid)
        {
            Post("heart_beat", factory_guid, new EventParamModel());
        }

        public void NotifyVipChanged(string factory_guid, bool Isvip)
        {
            Post("vip_changed", factory_guid, new EventParamModel(), ("is_vip", Isvip));
        }

        /// <summary>The pairs keep their order and their repeated keys, as a list of key and value.</summary>
        public void ReportCustomEvent(string factory_guid, string eventName, List<(string key, object value)> eventParams)
        {
            // For example [("a",1),("a",2)] gives
            // "params":[{"key":"a","value":1},{"key":"a","value":2}]; as object keys, the second
            // "a" would replace the first.
            var pairs = new JArray(eventParams.Select(p => new JObject { ["key"] = p.key, ["value"] = ToJson(p.value) }));
            Post(eventName, factory_guid, new EventParamModel(), ("params", pairs));
        }

        private void Post(string eventName, string factoryGuid, IEventParamModel model, params (string key, object value)[] values)
        {
            // The first event of a name gets 1, then n+1, so the third page_load gets 3; the
            // number is used up even if the post later fails.
            model.SerialNo = serialNos.AddOrUpdate(eventName, 1, (_, n) => n + 1);
            model.TotalCount = Interlocked.Increment(ref totalCount);
            model.UserID = userId;
            // Keys set after this overwrite model keys of the same name, and a repeated extra key
            // keeps its last value.
            var body = JObject.FromObject(model);
            body["event"] = eventName;
            body["factory_guid"] = factoryGuid;
            foreach (var (key, value) in values)
            {
                body[key] = ToJson(value);
            }
            using (var content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json"))
            {
                // Blocks the caller until the endpoint answers or the timeout ends the wait.
                using (var response = http.PostAsync(AnalyticsUrl, content).GetAwaiter().GetResult())
                {
                    // A non-success status throws HttpRequestException out of the report method.
                    response.EnsureSuccessStatusCode();
                }
            }
        }

        private static JToken ToJson(object value)
        {
            return value == null ? JValue.CreateNull() : JToken.FromObject(value);
        }
    }
}
