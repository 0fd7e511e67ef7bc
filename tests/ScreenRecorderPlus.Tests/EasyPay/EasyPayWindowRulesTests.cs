/*
 * Tests the EasyPay window rules that run without a UI: the retention offer period, the weekly
 * renewal plan for one test group, the promotion countdown, and WeChat official-account QR login
 * against the local vendor server. The constructor resets the platform to Put, the key, user, VIP
 * flag, price overrides and order book before each test. Scan posts to a test-only endpoint that
 * records a scan for a scene and open id, which the next login poll picks up.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ScreenRecorderPlus.EasyPay;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.EasyPay.Tool;
using Xunit;

namespace ScreenRecorderPlus.Tests.EasyPay
{
    /// <summary>The non-UI rules and error paths behind the EasyPay windows and dialogs.</summary>
    [Collection("VendorServer")]
    public class EasyPayWindowRulesTests
    {
        /// <summary>
        /// Put is the platform these rules read prices under; taking the fixture makes the shared
        /// server start first.
        /// </summary>
        public EasyPayWindowRulesTests(VendorServerFixture server)
        {
            PaymentConfig.ServicesPlatform = PayServicesPlatform.Put;
            PaymentConfig.KEY = VendorServer.VendorServerApp.PayKey;
            PaymentConfig.NPUser = null;
            EasyPayHelper.IsVip = false;
            EasyPayHelper.AbPriceDic = null;
            JsonConfig.SaveConfig(new LocalStorageOrderModel());
        }

        private static void Scan(string scene, string openId)
        {
            using (var client = new HttpClient())
            {
                // EnsureSuccessStatusCode turns a refused scan into a test failure instead of a
                // later, less clear null login.
                client.PostAsync($"http://publicaccount.example/stand-in/wx-scan?scene={scene}&openId={openId}", null).Result.EnsureSuccessStatusCode();
            }
        }

        [Fact]
        public void RetentionOfferStartsAFreshDayOnceTheLastOneIsOver()
        {
            // The period file holds a Unix time in seconds, and a negative TimeRemaining means no
            // offer is running, which lets SetNewTimeSpan act.
            string periodFile = EasyPayHelper.CreatUserRoleFilePath("CurrentTime.txt", "CurrentTimeFile");
            long hourAgo = DateTimeOffset.UtcNow.AddHours(-1).ToUnixTimeSeconds();
            // Start an hour ago: still inside the last period, so its start becomes RetainDateTime
            // and some time remains.
            File.WriteAllText(periodFile, hourAgo.ToString());
            PaymentConfig.TimeRemaining = TimeSpan.FromSeconds(-1);
            EasyPayHelper.SetNewTimeSpan();
            Assert.True(PaymentConfig.TimeRemaining > TimeSpan.Zero);
            Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(hourAgo).LocalDateTime, PaymentConfig.RetainDateTime);

            // Start two days ago: that period is over, so a new one starts now.
            File.WriteAllText(periodFile, DateTimeOffset.UtcNow.AddDays(-2).ToUnixTimeSeconds().ToString());
            PaymentConfig.TimeRemaining = TimeSpan.FromSeconds(-1);
            EasyPayHelper.SetNewTimeSpan();
            Assert.True(DateTime.Now - PaymentConfig.RetainDateTime < TimeSpan.FromMinutes(1));

            // While an offer still runs its period is left alone.
            PaymentConfig.TimeRemaining = TimeSpan.FromHours(3);
            // With three hours still left neither value changes, not even a default
            // RetainDateTime.
            PaymentConfig.RetainDateTime = default;
            EasyPayHelper.SetNewTimeSpan();
            Assert.Equal(TimeSpan.FromHours(3), PaymentConfig.TimeRemaining);
            Assert.Equal(default, PaymentConfig.RetainDateTime);
        }

        [Fact]
        public void PayPerUsePlansLeadWithTheWeeklyRenewalOnlyForTheTestGroup()
        {
            EasyPayHelper.OnceRenow = null;
            try
            {
                // Group b gets a weekly renewal first, period DAY, 7, single amount 9.9, and still
                // lists the 单次 plans; group a gets no renewal entry.
                EasyPayHelper.AbOnceTest = "b";
                var plans = EasyPayHelper.AddRenewWeek(EasyPayHelper.SortOnceMonthOnlineOrOutLinePrice(EasyPayHelper.GetbuyOncPrice()));
                Assert.True(plans.data[0].isRenew);
                Assert.Equal(("DAY", "7", "9.9"), (plans.data[0].productInfoRenew.periodType, plans.data[0].productInfoRenew.period, plans.data[0].productInfoRenew.singleAmount));
                Assert.Contains(plans.data, p => !p.isRenew && p.subject.Contains("单次"));

                EasyPayHelper.AbOnceTest = "a";
                plans = EasyPayHelper.AddRenewWeek(EasyPayHelper.SortOnceMonthOnlineOrOutLinePrice(EasyPayHelper.GetbuyOncPrice()));
                Assert.DoesNotContain(plans.data, p => p.isRenew);
            }
            finally
            {
                // AbOnceTest is static, so it is reset even when an assertion fails.
                EasyPayHelper.AbOnceTest = null;
            }
        }

        [Fact]
        public void PromotionCountsDownToTheEndOfTheConfiguredActivity()
        {
            DateTime end = DateTime.Now.AddHours(2);
            // The group a activity is open, began in the past and ends two hours from now, written
            // in the yyyy-M-d-H-m-s form the model parses.
            string config = JsonConvert.SerializeObject(new { abActive = new { a = new { activeOpen = "1", isAgain = "0", disCount = 0.8, startTime = "2020-1-1-0-0-0", endTime = end.ToString("yyyy-M-d-H-m-s") } } });
            EasyPayHelper.ActiveModel = ABActiveModel.InitWithData(config, "a");
            Assert.True(EasyPayHelper.ActiveModel.ActiveOpen);
            // The countdown to that end is just under two hours; an end time that cannot be parsed
            // gives zero.
            TimeSpan left = EasyPayHelper.SetConfigTimeSpan();
            Assert.InRange(left, TimeSpan.FromHours(2) - TimeSpan.FromMinutes(1), TimeSpan.FromHours(2));

            EasyPayHelper.ActiveModel.Endtime = "soon";
            Assert.Equal(TimeSpan.Zero, EasyPayHelper.SetConfigTimeSpan());
        }

        [Fact]
        public async Task OfficialAccountQrLoginWaitsForTheScan()
        {
            // A new scene string is made before the ticket request, and Ticket_sceneStr is the
            // scene Scan later marks.
            TradeHelper.ChangeTicketSceneStr();
            string ticket = TradeHelper.CreateRequestOATicketData();
            Assert.StartsWith("ticket-", await TradeHelper.GetOATicketAsync(ticket));
            // Before any scan the poll returns null and nobody is signed in.
            Assert.Null(await EasyPayHelper.LoginByWechatOAAsync(ticket));
            Assert.Null(PaymentConfig.NPUser);

            string openId = "oa-" + Guid.NewGuid().ToString("N");
            Scan(TradeHelper.Ticket_sceneStr, openId);
            // After the scan the login returns a user whose userIdToken is the open id, without
            // VIP, and writes its accessToken to the session cache file.
            var user = await EasyPayHelper.LoginByWechatOAAsync(ticket);
            Assert.Equal(openId, user?.userIdToken);
            Assert.False(EasyPayHelper.IsVip);
            var saved = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, object>>(File.ReadAllText(Path.Combine(Path.GetTempPath(), PaymentConfig.QHLy_CacheFileName)));
            Assert.Equal(user.accessToken, saved["accessToken"]);
        }
    }
}
