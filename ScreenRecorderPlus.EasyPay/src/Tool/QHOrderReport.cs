/*
 * Reports a completed order to an order-upload service by posting a signed JSON body with
 * RestSharp, then returns the success flag of the reply. The shared client targets
 * PaymentConfig.QH360ORDERURL and waits at most 5000 ms per request.
 */
using Newtonsoft.Json;
using RestSharp;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;

namespace ScreenRecorderPlus.EasyPay.Tool
{
    /// <summary>
    /// 奇虎订单上报
    /// </summary>
    public class QHOrderReport
    {
        /// <summary>
        /// Rested客户端
        /// </summary>
        protected static RestClient restClient = new RestClient(PaymentConfig.QH360ORDERURL) { Timeout = 5000 };

        /// <summary>
        /// 上报订单
        /// </summary>
        /// <param name="accountId">登录的账户Id</param>
        /// <param name="orderId">订单号</param>
        /// <param name="price">价格</param>
        /// <param name="vipLength">购买Vip的时间长度</param>
        /// <param name="subject">商品名称</param>
        /// <param name="version">当前应用版本</param>
        /// <param name="time">时间</param>
        public static bool UploadOrderAsync(string accountId, string orderId, double price, string vipLength, string subject, string version, string time)
        {
            if (string.IsNullOrEmpty(accountId) || accountId == null)
            {
                return false;
            }
            // sign, noncestr and timestamp are taken from a new LantanexJsonModel on every call.
            LantanexJsonModel model = new LantanexJsonModel();
            // The anonymous object's property names become the JSON keys, so renaming a member
            // here changes the field the server receives; orderType is always subscribe.
            var uploadOrderInfoJsonModel = new
            {
                packageName = PaymentConfig.PACKAGE_NAME,
                sign = model.sign,
                noncestr = model.noncestr,
                timestamp = model.timestamp.ToString(),
                accountId,
                orderId,
                orderType = "subscribe",
                subject,
                vipLength,
                price,
                version,
                time
            };
            RestRequest request = new RestRequest("/appPay/api/joint360/order/uploadOrder", Method.POST, DataFormat.Json);
            request.AddJsonBody(uploadOrderInfoJsonModel);
            // Post runs synchronously, so the calling thread blocks until the reply arrives or the
            // timeout expires.
            var resp = restClient.Post(request);
            // Only the succ flag of the reply is used; any data it carries is dropped.
            var con = JsonConvert.DeserializeObject<LantanexWrapUserInfoJsonModel>(resp.Content);
            return con.succ;
        }
    }
}
