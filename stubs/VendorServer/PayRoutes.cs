// Stand-in for the vendor's TorlaVex / Lantanex pay and account server (appPay/api/...) and the WeChat
// sign-in endpoints the program calls. Billing and sign-in stand-in: users and orders live in memory,
// every user is unpaid (isR false, no credits) and every order is created unpaid. Only the route that a
// test calls, POST /stand-in/pay, marks an order paid; nothing here makes a user VIP by itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace VendorServer
{
    public static partial class VendorServerApp
    {
        /// <summary>The signing key the program's build carries (PaymentConfig.KEY).</summary>
        public static string PayKey { get; set; } = "YOUR_TORLAVEX_KEY";

        private class User
        {
            public string UserId;
            public string Token;
            public readonly HashSet<string> Tokens = new HashSet<string>();
            public string Mobile = "";
            public readonly HashSet<string> OpenIds = new HashSet<string>();
            public bool IsR;
            public DateTime? Expire;
            public readonly Dictionary<string, int> Credits = new Dictionary<string, int>();
        }

        private class Order
        {
            public string OrderNo;
            public string OutTradeNo;
            public User User;
            public double Amount;
            public int VipLength;
            public string Channel;
            public string FunctionId;
            public int BuyCount;
            public bool Paid;
        }

        private static readonly object payLock = new object();
        private static readonly List<User> users = new List<User>();
        private static readonly List<Order> orders = new List<Order>();
        private static int serial;
        /// <summary>Sign-in QR codes (official-account scenes, qrconnect uuids) and the WeChat user a test scanned them with.</summary>
        private static readonly Dictionary<string, string> scans = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> wxCodes = new Dictionary<string, string>();

        static partial void MapPay(WebApplication app)
        {
            const string api = "/appPay/api/";
            Post(app, api + "user/info/tokenLogin", body => WithUser(body, user => UserAnswer(user, true)));
            Post(app, api + "user/info/thirdPartyLogin", body =>
            {
                string openId = (string)body["openId"];
                if (string.IsNullOrEmpty(openId))
                {
                    // The intermodal builds poll this route with the token-login body.
                    return WithUser(body, user => UserAnswer(user, true));
                }
                string key = (string)body["loginPlatform"] + ":" + openId;
                var user = users.FirstOrDefault(u => u.OpenIds.Contains(key));
                if (user == null)
                {
                    user = new User { UserId = "u" + (++serial).ToString("D6") };
                    user.OpenIds.Add(key);
                    users.Add(user);
                }
                return UserAnswer(user, true);
            });
            Post(app, api + "user/function/reduceNumber", body => WithUser(body, user =>
            {
                string functionId = (string)body["functionId"];
                if (!user.Credits.TryGetValue(functionId ?? "", out int left) || left <= 0)
                {
                    return Fail("no use left for " + functionId);
                }
                user.Credits[functionId] = left - 1;
                return UserAnswer(user, false);
            }));
            Post(app, api + "user/info/cancellation", body => WithUser(body, user =>
            {
                users.Remove(user);
                return Ok("cancelled");
            }));
            Post(app, api + "user/info/getUserOrders", body => WithUser(body, user => Ok(new JsonArray(orders.Where(o => o.User == user).Select(o => (JsonNode)new JsonObject
            {
                ["orderNo"] = o.OrderNo,
                ["outTradeNo"] = o.OutTradeNo,
                ["state"] = o.Paid ? "1" : "0",
                ["vipLength"] = o.VipLength,
                ["orderAmount"] = o.Amount,
                ["datasource"] = o.Channel
            }).ToArray()))));
            Post(app, api + "product/getProducts", body =>
            {
                var products = JsonNode.Parse(File.ReadAllText(Path.Combine(DataFolder, "products.json"))).AsArray();
                var ids = body["functionIds"]?.AsArray().Select(i => (string)i).ToList();
                var chosen = products.Where(p => ids != null ? ids.Contains((string)p["functionId"]) : (bool?)p["default"] == true);
                return Ok(new JsonArray(chosen.Select(p => p.DeepClone()).ToArray()));
            });
            Post(app, api + "wechat/pay/nativeOrder", body => CreateOrder(body, "wechat", (string)body["total_fee"], order => new JsonObject
            {
                ["outTradeId"] = order.OutTradeNo,
                ["code_url"] = "weixin://wxpay/bizpayurl?pr=" + order.OrderNo,
                ["trade_type"] = "NATIVE",
                ["prepay_id"] = "wx" + order.OrderNo
            }));
            Post(app, api + "alipay/pay/precreate", body => CreateOrder(body, "alipay", (string)body["total_amount"], order => new JsonObject
            {
                ["msg"] = "Success",
                ["code"] = "10000",
                ["out_trade_no"] = order.OutTradeNo,
                ["qr_code"] = "https://qr.alipay.com/" + order.OrderNo
            }));

            Post(app, api + "joint360/order/uploadOrder", body =>
            {
                string account = (string)body["accountId"];
                var user = users.FirstOrDefault(u => u.UserId == account || u.OpenIds.Any(o => o.EndsWith(":" + account)));
                if (user == null || !double.TryParse(body["price"]?.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double price))
                {
                    return Fail("order refused");
                }
                orders.Add(new Order
                {
                    OrderNo = "P" + (++serial).ToString("D8"),
                    OutTradeNo = (string)body["orderId"],
                    User = user,
                    Amount = price,
                    VipLength = int.Parse((string)body["vipLength"] ?? "0"),
                    Channel = "QH360LY"
                });
                return Ok(null);
            });

            // The WeChat official-account sign-in of the 360 build: a ticket per scene; the scene
            // stays unscanned ("not logged in") until a test scans it.
            Post(app, "/account/api/wx/officialAccount/ticket", body => Ok("ticket-" + (string)body["sceneStr"]));
            Post(app, "/account/api/wx/officialAccount/scanStatus", body =>
                scans.TryGetValue((string)body["sceneStr"] ?? "", out string openId) ? Ok(new JsonObject { ["openId"] = openId }) : Ok(new JsonObject()));

            // WeChat website sign-in (qrconnect): a code per page, unscanned until a test scans it.
            app.MapGet("/connect/qrconnect", () =>
            {
                string uuid = Guid.NewGuid().ToString("N").Substring(0, 16);
                return Results.Content($"<img class=\"qrcode\" src=\"/connect/qrcode/{uuid}\" />", "text/html");
            });
            app.MapGet("/connect/l/qrconnect", (string uuid) =>
            {
                lock (payLock)
                {
                    if (scans.TryGetValue(uuid ?? "", out string openId))
                    {
                        string code = Guid.NewGuid().ToString("N");
                        wxCodes[code] = openId;
                        scans.Remove(uuid);
                        return Results.Text($"window.wx_errcode=405;window.wx_code='{code}';");
                    }
                    return Results.Text("window.wx_errcode=408;window.wx_code='';");
                }
            });

            // Only a test calls this: the WeChat user openId scans the sign-in code of the scene / uuid.
            app.MapPost("/stand-in/wx-scan", (string scene, string openId) =>
            {
                lock (payLock)
                {
                    scans[scene] = openId;
                    return Results.Ok();
                }
            });

            // Only a test calls this: it marks the order paid, and the user gets what the order bought.
            app.MapPost("/stand-in/pay", (string outTradeNo) =>
            {
                lock (payLock)
                {
                    var order = orders.FirstOrDefault(o => o.OutTradeNo == outTradeNo);
                    if (order == null || order.Paid)
                    {
                        return Results.NotFound();
                    }
                    order.Paid = true;
                    var user = order.User;
                    if (order.FunctionId != null)
                    {
                        user.Credits.TryGetValue(order.FunctionId, out int left);
                        user.Credits[order.FunctionId] = left + order.BuyCount;
                    }
                    else
                    {
                        var from = user.Expire > DateTime.Now ? user.Expire.Value : DateTime.Now;
                        user.Expire = order.VipLength == 13 ? from.AddYears(100) : from.AddMonths(order.VipLength);
                        user.IsR = true;
                    }
                    return Results.Ok();
                }
            });

            // WeChat: the user of an authorization code that a scan issued (sns/oauth2/access_token).
            app.MapGet("/sns/oauth2/access_token", (string code) =>
            {
                lock (payLock)
                {
                    // Only the code is read here. WeChat's endpoint also requires appid, secret
                    // and grant_type and rejects a request that lacks a valid appid and secret,
                    // but this stub ignores them.
                    if (code == null || !wxCodes.Remove(code, out string openId))
                    {
                        return Results.Json(new JsonObject { ["errcode"] = 40029, ["errmsg"] = "invalid code" });
                    }
                    // Unlike WeChat's answer, this one has no refresh_token.
                    return Results.Json(new JsonObject
                    {
                        ["access_token"] = Guid.NewGuid().ToString("N"),
                        ["expires_in"] = 7200,
                        ["openid"] = openId,
                        ["scope"] = "snsapi_login"
                    });
                }
            });
        }

        private static void Post(WebApplication app, string path, Func<JsonNode, JsonObject> handle)
        {
            app.MapPost(path, async (HttpRequest request) =>
            {
                var body = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()) ?? new JsonObject();
                lock (payLock)
                {
                    return Results.Json(SignIsValid(body) ? handle(body) : Fail("sign error"));
                }
            });
        }

        /// <summary>
        /// The request signature: upper-case hex MD5 of "noncestr=N&amp;timestamp=T&amp;key=KEY".
        /// </summary>
        private static bool SignIsValid(JsonNode body)
        {
            string source = $"noncestr={(string)body["noncestr"]}&timestamp={(string)body["timestamp"]}&key={PayKey}";
            string sign = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(source)));
            return sign == (string)body["sign"];
        }

        private static JsonObject WithUser(JsonNode body, Func<User, JsonObject> handle)
        {
            string token = (string)body["accessToken"];
            var user = users.FirstOrDefault(u => token != null && u.Tokens.Contains(token));
            return user != null ? handle(user) : Fail("token invalid");
        }

        private static JsonObject CreateOrder(JsonNode body, string channel, string amount, Func<Order, JsonObject> answer)
        {
            string userId = (string)body["userId"];
            var user = users.FirstOrDefault(u => u.UserId == userId || u.OpenIds.Any(o => o.EndsWith(":" + userId)));
            if (user == null || !double.TryParse(amount, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double price))
            {
                return Fail("order refused");
            }
            var function = body["functions"]?.AsArray().FirstOrDefault();
            var order = new Order
            {
                OrderNo = "P" + (++serial).ToString("D8"),
                OutTradeNo = DateTime.Now.ToString("yyyyMMddHHmmss") + serial.ToString("D6"),
                User = user,
                Amount = price,
                VipLength = int.Parse(body["vipType"]?.ToString() ?? "0"),
                Channel = channel,
                FunctionId = (string)function?["functionId"],
                BuyCount = int.TryParse((string)function?["buyCount"], out int count) ? count : 0
            };
            orders.Add(order);
            return Ok(answer(order));
        }

        private static JsonObject UserAnswer(User user, bool newToken)
        {
            if (newToken || user.Token == null)
            {
                user.Token = Guid.NewGuid().ToString("N");
                user.Tokens.Add(user.Token);
            }
            var functions = user.Credits.Select(c => (JsonNode)new JsonObject
            {
                ["functionId"] = c.Key,
                ["useNumber"] = c.Value.ToString(),
                ["purchasingType"] = "times"
            }).ToArray();
            return Ok(new JsonObject
            {
                ["userId"] = user.UserId,
                ["accessToken"] = user.Token,
                ["isR"] = user.IsR,
                ["vipType"] = user.IsR ? 1 : 0,
                ["timeExpire"] = user.Expire?.ToString("yyyy-MM-dd HH:mm:ss") ?? "",
                ["timeStart"] = "",
                ["overdue"] = false,
                ["mobile"] = user.Mobile,
                ["isSync"] = false,
                ["createDate"] = "",
                ["functions"] = functions.Length > 0 ? new JsonArray(functions) : null
            });
        }

        private static JsonObject Ok(JsonNode data) => new JsonObject
        {
            ["succ"] = true,
            ["statusCode"] = 200,
            ["msg"] = "success",
            ["data"] = data,
            ["time"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
        };

        private static JsonObject Fail(string message) => new JsonObject
        {
            ["succ"] = false,
            ["statusCode"] = 400,
            ["msg"] = message,
            ["data"] = message,
            ["time"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
        };
    }
}
