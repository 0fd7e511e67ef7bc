/*
 * Request and response shapes for Alipay QR payment. GetALiPayQRInfo asks for a one-time payment
 * QR, and ALiPayQRInfo carries the answer. GetALiPayQRSignInfo asks for a recurring-payment sign
 * QR, and ALiPaySignQRInfo carries that answer. None of these classes derives from
 * LantanexRequestBaseModel, so sign, noncestr, timestamp and head start null and must be filled in
 * by the caller.
 */
namespace ScreenRecorderPlus.EasyPay.Classes.TorlaVex
{
    public class GetALiPayQRInfo
    {
        public string total_amount { get; set; }
        public string subject { get; set; }
        public string sign { get; set; }
        public string vipType { get; set; }
        public string packageName { get; set; }
        public string app_id { get; set; }
        public string userId { get; set; }
        public string noncestr { get; set; }
        public string timestamp { get; set; }
        public string body { get; set; }
        public Head head { get; set; }
    }
    // 自动续费参数
    public class GetALiPayQRSignInfo
    {
        public string sign { get; set; }
        public string packageName { get; set; }
        public string accessToken { get; set; }
        public string appId { get; set; }
        public string qrCode { get; set; }
        public string noncestr { get; set; }
        public string timestamp { get; set; }
        public string body { get; set; }
        public string channelName { get; set; }
        public Head head { get; set; }
        /// <summary>
        /// The recurring fields from singleAmount onward match the names in ProductInfoRenew, and
        /// all of them are strings, so numbers arrive as text.
        /// </summary>
        public string singleAmount { get; set; }
        public string periodType { get; set; }
        public string period { get; set; }
        public string signValidityPeriod { get; set; }
        public string subMerchantName { get; set; }
        public string subMerchantServiceName { get; set; }
        public string subMerchantServiceDescription { get; set; }
    }
    public class ALiPaySignQRInfo
    {
        public bool succ { get; set; }
        public int statusCode { get; set; }
        public string msg { get; set; }
        public Data data { get; set; }
        public long time { get; set; }
        public class Data
        {
            public string msg { get; set; }
            public string code { get; set; }
            /// <summary>
            /// The two Data classes name the same items differently: outTradeNo and signOrQrCode
            /// here, against out_trade_no and qr_code in ALiPayQRInfo. Each wrapper therefore fits
            /// only its own response.
            /// </summary>
            public string outTradeNo { get; set; }
            public string signOrQrCode { get; set; }
        }
    }
    public class ALiPayQRInfo
    {
        public bool succ { get; set; }
        public int statusCode { get; set; }
        public string msg { get; set; }
        public Data data { get; set; }
        public long time { get; set; }
        public class Data
        {
            public string msg { get; set; }
            public string code { get; set; }
            public string out_trade_no { get; set; }
            public string qr_code { get; set; }
        }
    }
}
