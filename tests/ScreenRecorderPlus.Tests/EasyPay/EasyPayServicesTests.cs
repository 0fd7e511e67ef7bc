/*
 * Exercises the EasyPay helper and Utils services end to end against the local vendor server that
 * VendorServerFixture starts and routes this process's HTTP traffic to. The constructor resets the
 * static PaymentConfig and EasyPayHelper fields the tests touch, deletes the cached session file
 * and saves an empty order book, so each test starts signed out with no handlers attached. Tests
 * sign in as a new user, build an order with the request models the pay-QR methods send, and mark
 * it paid through a test-only endpoint. They then check session restore, VIP state, purchase
 * reports, order history and pay-per-use credit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ScreenRecorderPlus.EasyPay;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using Xunit;

namespace ScreenRecorderPlus.Tests.EasyPay
{
    /// <summary>
    /// The EasyPay services against the pay / account stand-in. The pay-QR methods return WPF images
    /// and cannot run here, so an order is created with the request model they send.
    /// </summary>
    [Collection("VendorServer")]
    public class EasyPayServicesTests
    {
        /// <summary>
        /// The cached session that CheckLoginState reads back; tests delete or rewrite it to decide
        /// whether a session can be restored.
        /// </summary>
        private static readonly string SessionFile = Path.Combine(Path.GetTempPath(), PaymentConfig.QHLy_CacheFileName);

        /// <summary>
        /// Taking the fixture makes xUnit start the shared server first, and because all this state
        /// is static, the reset below keeps tests from seeing each other's user, VIP flag, price
        /// overrides or callbacks.
        /// </summary>
        public EasyPayServicesTests(VendorServerFixture server)
        {
            PaymentConfig.ServicesPlatform = PayServicesPlatform.Onlinedown;
            PaymentConfig.KEY = VendorServer.VendorServerApp.PayKey;
            PaymentConfig.NPUser = null;
            EasyPayHelper.IsVip = false;
            EasyPayHelper.AbPriceDic = null;
            EasyPayHelper.CannotSendPurchase = false;
            EasyPayHelper.ReportPurchase = null;
            EasyPayHelper.VipStatusChanged = null;
            EasyPayHelper.LoginStatusChanged = null;
            // Removing the session file and saving an empty LocalStorageOrderModel clears whatever
            // an earlier test signed in as or ordered.
            File.Delete(SessionFile);
            var book = new LocalStorageOrderModel();
            JsonConfig.SaveConfig(book);
        }

        private static void SignIn()
        {
            // A random open id makes every call a new user with no purchases; success returns true
            // and fills PaymentConfig.NPUser, which CreateOrder and the tests then read.
            Assert.True(EasyPayHelper.GetLeveModeInfo("open-" + Guid.NewGuid().ToString("N"), PaymentConfig.PACKAGE_NAME));
        }

        /// <summary>Sends the order request of the pay-QR methods; answers the trade number.</summary>
        private static string CreateOrder(bool wechat, TorlaVexProductInfo product)
        {
            // Nonce and timestamp are signed with PaymentConfig.KEY; the last test shows the
            // server refuses a sign made with another key.
            string noncestr = Guid.NewGuid().ToString("N");
            string timestamp = Utils.GetTimeStamp();
            string sign = Utils.GetSign(noncestr, timestamp, PaymentConfig.KEY);
            // The WeChat model takes total_fee and an int vipType, the Alipay model total_amount
            // and a string vipType; both need NPUser.realUserId, so SignIn must run before this.
            object request = wechat
                ? new GetWechatPayQRInfo { appid = PaymentConfig.WECHATPAYAPPID, total_fee = product.price.ToString(), vipType = product.buyCount, subject = product.subject, userId = PaymentConfig.NPUser.realUserId, packageName = PaymentConfig.PACKAGE_NAME, noncestr = noncestr, timestamp = timestamp, sign = sign }
                : new GetALiPayQRInfo { app_id = PaymentConfig.ALIAPPID, total_amount = product.price.ToString(), vipType = product.buyCount.ToString(), subject = product.subject, userId = PaymentConfig.NPUser.realUserId, packageName = PaymentConfig.PACKAGE_NAME, noncestr = noncestr, timestamp = timestamp, sign = sign };
            var body = EasyPayHelper.ObjectToMap(request);
            // Pay-per-use products, whose subject contains 单次, also send a functions list with the
            // function id, purchase type times, count and price; plans are sent without it.
            if (product.subject.Contains("单次"))
            {
                body.Add("functions", new[] { new Dictionary<string, string> { { "functionId", product.functionId }, { "purchasingType", "times" }, { "buyCount", product.buyCount.ToString() }, { "price", product.price.ToString() } } });
            }
            string answer = Utils.SendHttpRequest(wechat ? PaymentConfig.WECHATQRURL : PaymentConfig.ALIPAYQRURL, JsonConvert.SerializeObject(body));
            // The two channels answer in different shapes: WeChat puts the trade number in
            // data.outTradeId, Alipay in data.out_trade_no.
            string tradeNo = wechat ? JsonConvert.DeserializeObject<WechatPayQRInfo>(answer).data.outTradeId : JsonConvert.DeserializeObject<ALiPayQRInfo>(answer).data.out_trade_no;
            // The number is kept both as the current order and in the saved order book, which
            // OrderBookKeepsOrdersAndHistoryShowsTheirState reads back.
            PaymentConfig.OrderNumber = tradeNo;
            EasyPayHelper.AddOrder(tradeNo);
            return tradeNo;
        }

        /// <summary>What only a test does: the stand-in marks the order paid.</summary>
        private static void Pay(string tradeNo)
        {
            using (var client = new HttpClient())
            {
                // EnsureSuccessStatusCode makes a refused call fail the test; the request reaches
                // the local server through the default proxy the fixture sets.
                client.PostAsync("http://pay.vendorapps.example/stand-in/pay?outTradeNo=" + tradeNo, null).Result.EnsureSuccessStatusCode();
            }
        }

        private static TorlaVexProductInfo Product(string functionId)
        {
            // Price lists are read under the Put platform, then Onlinedown is restored for the
            // calls the tests make next.
            PaymentConfig.ServicesPlatform = PayServicesPlatform.Put;
            // The pay-per-use list is searched first; if it has no data or no match, the full
            // product list is used, and First throws when neither has the id.
            var product = Utils.GetKeepOncePrice().data?.FirstOrDefault(p => p.functionId == functionId)
                ?? Utils.GetTorlaVexProductInfos().data.First(p => p.functionId == functionId);
            PaymentConfig.ServicesPlatform = PayServicesPlatform.Onlinedown;
            return product;
        }

        [Fact]
        public async Task SavedSessionComesBackUnpaidThenVipOncePaid()
        {
            // SignIn leaves a saved session; clearing NPUser makes CheckLoginState restore that
            // user from the file, raise LoginStatusChanged once and find no VIP yet.
            SignIn();
            string userId = PaymentConfig.NPUser.fakeUserId;
            PaymentConfig.NPUser = null;
            int signIns = 0;
            EasyPayHelper.LoginStatusChanged = () => signIns++;

            await EasyPayHelper.CheckLoginState();
            Assert.Equal(userId, PaymentConfig.NPUser?.fakeUserId);
            Assert.False(EasyPayHelper.IsVip);
            Assert.Equal(1, signIns);

            // Buying 0088 by Alipay and paying it makes the next check report VIP, raise
            // VipStatusChanged and fill timeExpire.
            Pay(CreateOrder(false, Product("0088")));
            int raised = 0;
            EasyPayHelper.VipStatusChanged = () => raised++;
            await EasyPayHelper.CheckLoginState();
            Assert.True(EasyPayHelper.IsVip);
            Assert.True(raised > 0);
            Assert.NotEmpty(PaymentConfig.NPUser.timeExpire);
        }

        [Fact]
        public async Task LoggedOutOrRefusedSessionIsNotRestored()
        {
            SignIn();
            // Case one: with the session file removed after sign-in there is nothing to restore.
            File.Delete(SessionFile);
            PaymentConfig.NPUser = null;
            await EasyPayHelper.CheckLoginState();
            Assert.Null(PaymentConfig.NPUser);

            // Case two: a file whose token the server refuses is discarded, NPUser stays null, the
            // IsVip set beforehand is cleared and the file is deleted.
            File.WriteAllText(SessionFile, JsonConvert.SerializeObject(new Dictionary<string, string> { { "fakeUserId", "u1" }, { "accessToken", "not-a-token" } }));
            EasyPayHelper.IsVip = true;
            await EasyPayHelper.CheckLoginState();
            Assert.Null(PaymentConfig.NPUser);
            Assert.False(EasyPayHelper.IsVip);
            Assert.False(File.Exists(SessionFile));
        }

        [Fact]
        public void PriceListOfThePlatformTakesTheOpenOnlineOverrides()
        {
            PaymentConfig.ServicesPlatform = PayServicesPlatform.Put;
            // Only entries with isOpen 1 apply: the yearly plan (buyCount 12) becomes 88, while
            // the closed monthly override of 1 is ignored, so the month plan keeps 38.
            EasyPayHelper.AbPriceDic = new Dictionary<string, object>
            {
                { "year", new Dictionary<string, string> { { "isOpen", "1" }, { "value", "88" } } },
                { "month", new Dictionary<string, string> { { "isOpen", "0" }, { "value", "1" } } }
            };
            var prices = EasyPayHelper.SortOnceMonthOnlineOrOutLinePrice(Utils.GetTorlaVexProductInfos());

            Assert.Equal(new[] { "0086", "0088", "0370" }, prices.data.Select(p => p.functionId).OrderBy(i => i));
            Assert.Equal(88, prices.data.Single(p => p.buyCount == 12).price);
            Assert.Equal(38, prices.data.Single(p => p.buyCount == 1).price);
        }

        [Fact]
        public async Task WechatAndAlipayOrdersAreFoundPaidAndReportedOnce()
        {
            SignIn();
            var reports = new List<(int category, int cents, string channel, string order, bool once)>();
            // The handler keeps category, cents, channel, order and the once flag of each report,
            // dropping currency and the success flag.
            EasyPayHelper.ReportPurchase = (category, cents, currency, channel, order, suc, once) => reports.Add((category, cents, channel, order, once));

            string wechatOrder = CreateOrder(true, Product("0374"));
            // Before payment nothing is found; after paying and refreshing user info the WeChat
            // order is reported once, and a second call finds nothing new.
            Assert.False(await EasyPayHelper.FindOnceBuyDealToSend(false));
            Pay(wechatOrder);
            await EasyPayHelper.GetUserInfo();
            Assert.True(await EasyPayHelper.FindOnceBuyDealToSend(false));
            Assert.False(await EasyPayHelper.FindOnceBuyDealToSend(false));
            // The pay-per-use WeChat order is reported as category 1, 990 cents, channel wechat,
            // once true.
            Assert.Equal(new[] { (1, 990, "wechat", wechatOrder, true) }, reports);

            string alipayOrder = CreateOrder(false, Product("0086"));
            Pay(alipayOrder);
            await EasyPayHelper.GetUserInfo();
            Assert.True(EasyPayHelper.IsVip);
            // With the argument true the paid Alipay plan is found once and reported as category
            // 13, 19800 cents, once false, making two reports in all.
            Assert.True(await EasyPayHelper.FindOnceBuyDealToSend(true));
            Assert.False(await EasyPayHelper.FindOnceBuyDealToSend(true));
            Assert.Equal((13, 19800, "alipay", alipayOrder, false), reports.Last());
            Assert.Equal(2, reports.Count);
        }

        [Fact]
        public async Task OrderBookKeepsOrdersAndHistoryShowsTheirState()
        {
            SignIn();
            // A new user has no history, so the answer is (false, null).
            Assert.Equal((false, null), await EasyPayHelper.GetHistoricalOrders());

            // A blank order number is not stored: after it and one real order the book holds only
            // the real order, created within the last minute.
            EasyPayHelper.AddOrder(" ");
            string order = CreateOrder(true, Product("0370"));
            var book = new LocalStorageOrderModel();
            Assert.True(JsonConfig.LoadConfig(ref book).success);
            Assert.Equal(new[] { order }, book.OrderInfo.Select(o => o.OrderNo));
            Assert.True(DateTime.Now - book.OrderInfo[0].CreationTime < TimeSpan.FromMinutes(1));

            var (found, history) = await EasyPayHelper.GetHistoricalOrders();
            Assert.True(found);
            // History shows state 0 for the unpaid order and 1 once Pay has run.
            Assert.Equal("0", history.Single(o => o.outTradeNo == order).state);
            Pay(order);
            Assert.Equal("1", (await EasyPayHelper.GetHistoricalOrders()).Item2.Single(o => o.outTradeNo == order).state);
        }

        [Fact]
        public async Task PayPerUseCreditIsConsumedAndThenRefused()
        {
            SignIn();
            // One 0374 purchase gives one use, which the first FunctionNumReduceHttpSend spends.
            Pay(CreateOrder(false, Product("0374")));
            await EasyPayHelper.GetUserInfo();
            Assert.Equal(1, EasyPayHelper.GetFunctionOnces());

            EasyPayHelper.FunctionNumReduceHttpSend("0374");
            Assert.Equal(0, EasyPayHelper.GetFunctionOnces());
            string token = PaymentConfig.NPUser.accessToken;
            // A second spend with no uses left keeps the same access token, and the refreshed
            // server record still shows useNumber 0.
            EasyPayHelper.FunctionNumReduceHttpSend("0374");
            Assert.Equal(token, PaymentConfig.NPUser.accessToken);
            await EasyPayHelper.GetUserInfo();
            Assert.Equal("0", PaymentConfig.NPUser.functions.Single()["useNumber"]);
        }

        [Fact]
        public void RequestsAreSignedWithTheKeyAndRefusedWithAnother()
        {
            var model = new LantanexJsonModel();
            // A new LantanexJsonModel carries a sign equal to GetSign over its own nonce and
            // timestamp with the current key.
            Assert.Equal(model.sign, Utils.GetSign(model.noncestr, model.timestamp, PaymentConfig.KEY));

            PaymentConfig.KEY = "another key";
            // Under a different key the server refuses sign-in, so GetLeveModeInfo returns false;
            // the next constructor restores the key.
            Assert.False(EasyPayHelper.GetLeveModeInfo("open-" + Guid.NewGuid().ToString("N"), PaymentConfig.PACKAGE_NAME));
        }
    }
}
