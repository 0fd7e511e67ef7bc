/*
 * Base class for signed request bodies. Construction fills head from PaymentConfig, draws a fresh
 * nonce and timestamp, and then signs with an uppercase MD5 of those two values plus
 * PaymentConfig.KEY.
 */
using ScreenRecorderPlus.EasyPay.Configs;
using System;
using System.Security.Cryptography;
using System.Text;

namespace ScreenRecorderPlus.EasyPay.Classes.TorlaVex
{
    public class LantanexRequestBaseModel
    {
        public LantanexRequestBaseModel()
        {
            head = new Head()
            {
                versioncode = PaymentConfig.Lantanex_AUTH_PackageVersionCode,
                packagename = PaymentConfig.PACKAGE_NAME,
                flavorName = "windows"
            };
            // The nonce and timestamp must be set before GetSign, which reads them. If either
            // changes later, sign stays stale until GetSign is called again.
            noncestr = GetNoncestr();
            timestamp = GetTimeStamp();
            sign = GetSign();
        }

        public string sign { get; set; }
        public string accessToken { get; set; }
        /// <summary>
        /// This property is read-only and comes from PaymentConfig on every read; accessToken, by
        /// contrast, is left for the caller to set.
        /// </summary>
        public string packageName
        {
            get
            {
                return PaymentConfig.PACKAGE_NAME;
            }
        }
        public string timestamp { get; set; }
        public string noncestr { get; set; }
        public Head head { get; set; }

        public string GetTimeStamp()
        {
            // Whole seconds since the 1970 epoch, from the UTC clock. Convert.ToInt64 rounds the
            // double to the nearest second rather than truncating it.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }

        public string GetNoncestr()
        {
            // Guid.ToString gives 32 hex digits in hyphen-separated groups, so once the hyphens
            // are removed Substring keeps all 32.
            return Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
        }

        public string GetSign()
        {
            // 原始字符串
            string originalString = $"noncestr={noncestr}&timestamp={timestamp}&key={PaymentConfig.KEY}";
            // 签名
            string signString = GetMD5WithString(originalString).ToUpper();
            return signString;
        }

        public string GetMD5WithString(string source)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] sor = Encoding.UTF8.GetBytes(source);
            byte[] result = md5.ComputeHash(sor, 0, sor.Length);
            md5.Clear();
            string destination = string.Empty;
            for (int i = 0; i < result.Length; i++)
            {
                // Each byte becomes lowercase hex padded to two digits (0x0a gives "0a"), so the
                // 16 hash bytes always yield 32 characters and the PadLeft below leaves them
                // unchanged.
                destination += Convert.ToString(result[i], 16).PadLeft(2, '0');
            }
            destination = destination.PadLeft(32, '0');
            return destination;
        }
    }
}
