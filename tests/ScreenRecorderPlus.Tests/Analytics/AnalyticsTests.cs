using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using EasyPipes;
using NetPowAnalysis.MsgModels;
using NetPowAnalysisUnite;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using TelnoBex;
using TelnoBex.Interface;
using Xunit;

namespace ScreenRecorderPlus.Tests.Analytics
{
    /// <summary>
    /// The client's reports go through NetPowAnalysisManager and the pipe to the TelnoBex service, served
    /// here in-process on a pipe of this run, and on to the analytics endpoint of the vendor stand-in.
    /// </summary>
    [Collection("VendorServer")]
    public class AnalyticsTests : IDisposable
    {
        /// <summary>
        /// Static, so every instance in this process uses the same pipe name; the Guid keeps it
        /// apart from other runs on the same machine.
        /// </summary>
        private static readonly string pipeName = "TelnoBexTest" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Not readonly because the service-down test stops this server and replaces it, and
        /// Dispose must stop whichever server is current.
        /// </summary>
        private Server service;

        public AnalyticsTests()
        {
            Environment.SetEnvironmentVariable("TELNOBEX_PIPE", pipeName);
            service = Serve();
        }

        public void Dispose() => service.Stop();

        [Fact]
        public void LaunchArrivesAsALaunchEventWithItsValues()
        {
            var version = Guid.NewGuid().ToString();
            // As MainWindow.DoLogin passes the platform: parsed by its PayServicesPlatform name.
            var channel = (DataServicesPlatform)Enum.Parse(typeof(DataServicesPlatform), PayServicesPlatform.Qihu360.ToString());
            NetPowAnalysisManager.ReportAppLaunch("com.screenrecorder.plus", version, channel, 1700000000000, 1700000500000, "com.screenrecorder.plus", true, true);

            var e = Arrived("app_launch", x => x.GetProperty("app_version").GetString() == version);
            Assert.Equal("com.screenrecorder.plus", e.GetProperty("app_name").GetString());
            Assert.Equal("Qihu360", e.GetProperty("channel").GetString());
            Assert.Equal(1700000000000, e.GetProperty("first_install").GetInt64());
            Assert.Equal(1700000500000, e.GetProperty("last_update").GetInt64());
            Assert.True(e.GetProperty("is_vip").GetBoolean());
            // Only checks that both counters are at least 1, since this test does not fix their
            // exact values.
            Assert.True(e.GetProperty("serialNo").GetInt64() >= 1 && e.GetProperty("totalCount").GetInt64() >= 1);
            Assert.NotEmpty(e.GetProperty("newId").GetString());
            Assert.NotEmpty(e.GetProperty("uuId").GetString());
        }

        [Fact]
        public void EveryPayPlatformParsesIntoAChannel()
        {
            foreach (var platform in Enum.GetValues<PayServicesPlatform>())
            {
                // Enum.Parse throws ArgumentException for a name that DataServicesPlatform lacks,
                // so this fails on the first pay platform with no matching channel, which is the
                // mapping the launch test relies on.
                Assert.Equal(platform.ToString(), Enum.Parse(typeof(DataServicesPlatform), platform.ToString()).ToString());
            }
        }

        [Fact]
        public void PurchaseArrivesWithItsValues()
        {
            // The order number is a fresh Guid so that Arrived finds exactly this purchase.
            var orderNo = Guid.NewGuid().ToString("N");
            NetPowAnalysisManager.ReportPurchase((PurchaseCategory)12, 198, "CNY", "wechat", orderNo, true, "directpurchase");

            var e = Arrived("purchase", x => x.GetProperty("order_no").GetString() == orderNo);
            Assert.Equal("one_year", e.GetProperty("category").GetString());
            Assert.Equal(198, e.GetProperty("amount").GetInt32());
            Assert.Equal("wechat", e.GetProperty("channel").GetString());
            Assert.True(e.GetProperty("suc").GetBoolean());
            Assert.Equal("directpurchase", e.GetProperty("purchase_source").GetString());
        }

        [Fact]
        public void CustomEventArrivesWithItsPairsAndTheUserInfo()
        {
            var state = Guid.NewGuid().ToString();
            // The expected list below puts this user-info pair after the event's own two pairs, in
            // that order.
            NetPowAnalysisManager.AddUserInfoKeyValue("kid", "k42");
            NetPowAnalysisManager.ReportCustomEvent("安装过程", Pairs(("state", state), ("statue", "fail")));

            var e = Arrived("安装过程", x => Param(x, "state") == state);
            var pairs = e.GetProperty("params").EnumerateArray().Select(p => (p.GetProperty("key").GetString(), p.GetProperty("value").GetString())).ToList();
            Assert.Equal(new[] { ("state", state), ("statue", "fail"), ("kid", "k42") }, pairs);
        }

        [Fact]
        public void ReportWhileTheServiceIsDownDoesNotThrowAndLaterReportsStillArrive()
        {
            // The report made while the server is stopped only has to return without throwing; its
            // event is never looked for.
            service.Stop();
            NetPowAnalysisManager.ReportCustomEvent("event_screenreocrd", Pairs(("startRecording", "while-down")));

            // A new server on the same pipe name; the next report has to reach it, so the client
            // must still deliver after the outage.
            service = Serve();
            var id = Guid.NewGuid().ToString();
            NetPowAnalysisManager.ReportCustomEvent("event_screenreocrd", Pairs(("completeRecord", id)));
            Arrived("event_screenreocrd", x => Param(x, "completeRecord") == id);
        }

        private static Server Serve()
        {
            // The caller owns the returned server and must call Stop on it, as Dispose and the
            // service-down test do.
            var server = new Server(pipeName);
            server.RegisterService<ITelnoBexServer>(new TelnoBexServer());
            server.Start();
            return server;
        }

        private static List<KeyValuePair<string, object>> Pairs(params (string key, object value)[] pairs)
        {
            // Keeps the given order, which the custom-event test compares pair by pair.
            return pairs.Select(p => new KeyValuePair<string, object>(p.key, p.value)).ToList();
        }

        private static string Param(JsonElement e, string key)
        {
            // Returns null when no pair has the key, so a match lambda comparing against a Guid is
            // simply false for such events.
            return e.GetProperty("params").EnumerateArray().Where(p => p.GetProperty("key").GetString() == key)
                .Select(p => p.GetProperty("value").GetString()).FirstOrDefault();
        }

        /// <summary>Waits up to five seconds for the event to reach the analytics endpoint.</summary>
        private static JsonElement Arrived(string eventName, Func<JsonElement, bool> match)
        {
            using (var http = new HttpClient())
            {
                // Fifty polls 100 ms apart make the five-second limit; each poll re-reads the
                // whole list, since the endpoint returns every event posted so far.
                for (int i = 0; i < 50; i++)
                {
                    var events = JsonDocument.Parse(http.GetStringAsync(TelnoBexServer.AnalyticsUrl).Result).RootElement.EnumerateArray();
                    var found = events.Where(x => x.GetProperty("event").GetString() == eventName && match(x)).ToList();
                    if (found.Count > 0)
                    {
                        // The first match in posting order is the one returned.
                        return found[0];
                    }
                    Thread.Sleep(100);
                }
            }
            throw new Xunit.Sdk.XunitException($"No {eventName} event arrived.");
        }
    }
}
