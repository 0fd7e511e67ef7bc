/*
 * Request and response shapes for a WeChat Pay QR order. The request does not derive from
 * LantanexRequestBaseModel, so its sign, noncestr, timestamp and head start null.
 */
namespace ScreenRecorderPlus.EasyPay.Classes.TorlaVex
{
    public class GetWechatPayQRInfo
    {
        public string appid { get; set; }
        public string total_fee { get; set; }
        public string subject { get; set; }
        /// <summary>
        /// This is an int, unlike the string vipType in GetALiPayQRInfo, and total_fee is a string.
        /// </summary>
        public int vipType { get; set; }
        public string body { get; set; }
        public string packageName { get; set; }
        public string userId { get; set; }
        public string spbill_create_ip { get; set; }
        public string sign { get; set; }
        public string noncestr { get; set; }
        public string timestamp { get; set; }
        public string attach { get; set; }
        public Head head { get; set; }
    }
    public class WechatPayQRInfo
    {
        /// <summary>
        /// Unlike the Alipay wrappers, this one has no msg property.
        /// </summary>
        public bool succ { get; set; }
        public int statusCode { get; set; }
        public Data data { get; set; }
        public long time { get; set; }
        public class Data
        {
            public string outTradeId { get; set; }
            public string code_url { get; set; }
            public string trade_type { get; set; }
            public string prepay_id { get; set; }
        }

    }
}
