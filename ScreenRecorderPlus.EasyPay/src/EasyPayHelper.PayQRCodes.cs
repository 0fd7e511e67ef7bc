/*
 * Builds payment QR images for a selected product against the WeChat Pay and Alipay endpoints,
 * plus a few price, state and user-info helpers on the shared EasyPayHelper. Each payment method
 * fills a request object from PaymentConfig and the product view model, signs it, posts it as JSON
 * with Utils.SendHttpRequest, and turns the returned code into a frozen WPF BitmapImage.
 * PaymentConfig.NPUser must be set before any QR call, and a fallback QR of a fixed web address is
 * returned when it is null or anything throws. A successful order number is registered through
 * AddOrder, so later order checks depend on these calls having run first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.EasyPay.LySDK;
using ScreenRecorderPlus.EasyPay.ViewModels.TorlaVex;


namespace ScreenRecorderPlus.EasyPay
{
    public static partial class EasyPayHelper
    {
        /// <summary>
        /// Clears the ActiveOpen and IsAgain flags on the shared ActiveModel; nothing else is
        /// reset.
        /// </summary>
        public static void ChangeTimeSpan()
        {
            ActiveModel.ActiveOpen = false;
            ActiveModel.IsAgain = false;
        }

        /// <summary>
        /// Passes straight through to Utils.GetKeepOncePrice with no caching or error handling.
        /// </summary>
        public static TorlaVexProductResponse GetbuyOncPrice()
        {
            return Utils.GetKeepOncePrice();
        }

        /// <summary>
        /// Requests a WeChat Pay native-pay code for the product and returns it as a QR image. On
        /// success it also overwrites PaymentConfig.OrderNumber and registers the trade id with
        /// AddOrder.
        /// </summary>
        public static BitmapImage OnceBuyQRCode(TorlaVexVipProductItemViewModel SelectedProduct)
        {
            try
            {
                // Without a logged-in user there is no realUserId to bill, so the fixed fallback
                // QR is returned and no request is sent.
                if (PaymentConfig.NPUser == null)
                {
                    return BitmapToBitmapImage(TransCode("https://www.vendor.example/cn/", 5, 10));
                }
                GetWechatPayQRInfo getWechatPayQRInfo = new GetWechatPayQRInfo();
                getWechatPayQRInfo.appid = PaymentConfig.WECHATPAYAPPID;
                // Guid.ToString() gives 36 characters with four hyphens; removing them leaves
                // exactly 32 hex characters, so Substring(0, 32) keeps the whole value.
                getWechatPayQRInfo.noncestr = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
                getWechatPayQRInfo.vipType = SelectedProduct.ThisProduct.buyCount;
                getWechatPayQRInfo.userId = PaymentConfig.NPUser.realUserId;
                getWechatPayQRInfo.packageName = PaymentConfig.PACKAGE_NAME;
                // The fee comes from the displayed Price when it carries the ￥ sign, so "￥19.9"
                // becomes "19.9"; otherwise the numeric product price is formatted with the
                // current culture.
                string text = SelectedProduct.ThisProduct.price.ToString();
                if (SelectedProduct.Price.Contains("￥"))
                {
                    text = SelectedProduct.Price.Replace("￥", "");
                }
                getWechatPayQRInfo.total_fee = text;

                // Install and update times are joined by a hyphen, giving "yyyy-MM-dd
                // HH:mm:ss-yyyy-MM-dd HH:mm:ss" in the attach field.
                string attach = Utils.GetInstallDateTime().ToString("yyyy-MM-dd HH:mm:ss") + "-" + Utils.GetUpdateDateTime().ToString("yyyy-MM-dd HH:mm:ss");
                getWechatPayQRInfo.attach = attach;
                getWechatPayQRInfo.head = new Head();
                getWechatPayQRInfo.head.flavorName = "windows";
                getWechatPayQRInfo.head.packagename = PaymentConfig.PACKAGE_NAME;
                getWechatPayQRInfo.head.versioncode = PaymentConfig.Lantanex_AUTH_PackageVersionCode;
                getWechatPayQRInfo.subject = SelectedProduct.ThisProduct.subject + "-" + Utils.GetDescription(PaymentConfig.ServicesPlatform);
                getWechatPayQRInfo.body = SelectedProduct.ThisProduct.subject + "-" + Utils.GetDescription(PaymentConfig.ServicesPlatform);
                getWechatPayQRInfo.timestamp = Utils.GetTimeStamp();
                // When no internal address is found, the null-conditional leaves spbill_create_ip
                // null instead of throwing.
                getWechatPayQRInfo.spbill_create_ip = Utils.GetInternalIP()?.ToString();
                // The signature covers only the nonce, the timestamp and the shared key, so it
                // must be computed after timestamp is set.
                getWechatPayQRInfo.sign = Utils.GetSign(getWechatPayQRInfo.noncestr, getWechatPayQRInfo.timestamp, PaymentConfig.KEY);
                string requestJson = JsonConvert.SerializeObject(getWechatPayQRInfo);
                Bitmap qrBitmap;
                // Subjects containing 单次 are sent as a dictionary with an extra functions array
                // describing a times-based purchase, instead of the plain serialized request.
                if (SelectedProduct.ThisProduct.subject.Contains("单次"))
                {
                    Dictionary<string, string> dictionary = new Dictionary<string, string>();
                    dictionary.Add("functionId", SelectedProduct.ThisProduct.functionId);
                    dictionary.Add("purchasingType", "times");
                    dictionary.Add("buyCount", SelectedProduct.ThisProduct.buyCount.ToString());
                    dictionary.Add("price", SelectedProduct.ThisProduct.price.ToString());
                    Dictionary<string, string>[] functions = new Dictionary<string, string>[1] { dictionary };
                    // ObjectToMap keys the map by CLR property name, so the JSON sent in this
                    // branch uses property names rather than any serializer naming on the request
                    // class.
                    Dictionary<string, object> requestMap = ObjectToMap(getWechatPayQRInfo);
                    if (getWechatPayQRInfo == null)
                    {
                        return BitmapToBitmapImage(TransCode("https://www.vendor.example/cn/", 5, 10));
                    }
                    requestMap.Add("functions", functions);
                    requestJson = JsonConvert.SerializeObject(requestMap);
                }
                // A missing or malformed response makes data null, the dereference below throws,
                // and the catch returns the fallback QR.
                WechatPayQRInfo wechatPayQRInfo = JsonConvert.DeserializeObject<WechatPayQRInfo>(Utils.SendHttpRequest(PaymentConfig.WECHATQRURL, requestJson, "application/json"));
                qrBitmap = Utils.Code(wechatPayQRInfo.data.code_url, 5, 10);
                // OrderNumber is set before AddOrder so the shared config and the order list refer
                // to the same trade id.
                PaymentConfig.OrderNumber = wechatPayQRInfo.data.outTradeId;
                AddOrder(wechatPayQRInfo.data.outTradeId);
                return Utils.BitmapToBitmapImage(qrBitmap);
            }
            catch (Exception)
            {
                // Any failure, including network or JSON errors, ends here; TransCode itself
                // returns null if the encoder throws.
                return BitmapToBitmapImage(TransCode("https://www.vendor.example/cn/", 5, 10));
            }
        }

        /// <summary>
        /// Same flow as the WeChat request but against the Alipay QR endpoint, using total_amount
        /// and body instead of total_fee and attach. The product's AliQRSource is also set to the
        /// generated image as a side effect.
        /// </summary>
        public static BitmapImage GetAliPayBitMapImage(TorlaVexVipProductItemViewModel SelectedProduct)
        {
            try
            {
                if (PaymentConfig.NPUser == null)
                {
                    return BitmapToBitmapImage(TransCode("https://www.vendor.example/cn/", 5, 10));
                }
                GetALiPayQRInfo getALiPayQRInfo = new GetALiPayQRInfo();
                getALiPayQRInfo.app_id = PaymentConfig.ALIAPPID;
                getALiPayQRInfo.noncestr = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
                getALiPayQRInfo.vipType = SelectedProduct.ThisProduct.buyCount.ToString();
                getALiPayQRInfo.userId = PaymentConfig.NPUser.realUserId;
                getALiPayQRInfo.packageName = PaymentConfig.PACKAGE_NAME;
                string text = SelectedProduct.ThisProduct.price.ToString();
                if (SelectedProduct.Price.Contains("￥"))
                {
                    text = SelectedProduct.Price.Replace("￥", "");
                }
                getALiPayQRInfo.total_amount = text;

                string body = Utils.GetInstallDateTime().ToString("yyyy-MM-dd HH:mm:ss") + "-" + Utils.GetUpdateDateTime().ToString("yyyy-MM-dd HH:mm:ss");
                getALiPayQRInfo.body = body;
                getALiPayQRInfo.subject = SelectedProduct.ThisProduct.subject + "-" + Utils.GetDescription(PaymentConfig.ServicesPlatform);
                getALiPayQRInfo.timestamp = Utils.GetTimeStamp();
                getALiPayQRInfo.head = new Head();
                getALiPayQRInfo.head.flavorName = "windows";
                getALiPayQRInfo.head.packagename = PaymentConfig.PACKAGE_NAME;
                getALiPayQRInfo.head.versioncode = PaymentConfig.Lantanex_AUTH_PackageVersionCode;
                getALiPayQRInfo.sign = Utils.GetSign(getALiPayQRInfo.noncestr, getALiPayQRInfo.timestamp, PaymentConfig.KEY);
                string requestJson = JsonConvert.SerializeObject(getALiPayQRInfo);
                Bitmap qrBitmap;
                if (SelectedProduct.ThisProduct.subject.Contains("单次"))
                {
                    Dictionary<string, string> dictionary = new Dictionary<string, string>();
                    dictionary.Add("functionId", SelectedProduct.ThisProduct.functionId);
                    dictionary.Add("purchasingType", "times");
                    dictionary.Add("buyCount", SelectedProduct.ThisProduct.buyCount.ToString());
                    dictionary.Add("price", SelectedProduct.ThisProduct.price.ToString());
                    Dictionary<string, string>[] functions = new Dictionary<string, string>[1] { dictionary };
                    Dictionary<string, object> requestMap = ObjectToMap(getALiPayQRInfo);
                    if (getALiPayQRInfo == null)
                    {
                        return BitmapToBitmapImage(TransCode("https://www.vendor.example/cn/", 5, 10));
                    }
                    requestMap.Add("functions", functions);
                    requestJson = JsonConvert.SerializeObject(requestMap);
                }
                ALiPayQRInfo aLiPayQRInfo = JsonConvert.DeserializeObject<ALiPayQRInfo>(Utils.SendHttpRequest(PaymentConfig.ALIPAYQRURL, requestJson, "application/json"));
                qrBitmap = Utils.Code(aLiPayQRInfo.data.qr_code, 5, 10);
                // AliQRSource and the returned value are two separate BitmapImage conversions of
                // the same bitmap.
                SelectedProduct.AliQRSource = Utils.BitmapToBitmapImage(qrBitmap);
                PaymentConfig.OrderNumber = aLiPayQRInfo.data.out_trade_no;
                AddOrder(aLiPayQRInfo.data.out_trade_no);
                return Utils.BitmapToBitmapImage(qrBitmap);
            }
            catch (Exception)
            {
                return BitmapToBitmapImage(TransCode("https://www.vendor.example/cn/", 5, 10));
            }
        }

        /// <summary>
        /// Requests an Alipay agreement-signing code for a renewing product and decodes the base64
        /// image the server returns. It reads productInfoRenew, so that must be non-null or the
        /// catch yields the fallback QR.
        /// </summary>
        public static BitmapImage GetAlipaySigningCodeBitMapImage(TorlaVexVipProductItemViewModel SelectedProduct)
        {
            try
            {
                if (PaymentConfig.NPUser == null)
                {
                    return BitmapToBitmapImage(TransCode("https://www.vendor.example/cn/", 5, 10));
                }
                GetALiPayQRSignInfo getALiPayQRSignInfo = new GetALiPayQRSignInfo();
                getALiPayQRSignInfo.appId = "YOUR_ALIPAY_CONTRACT_APP_ID";
                getALiPayQRSignInfo.qrCode = "true";
                getALiPayQRSignInfo.noncestr = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
                getALiPayQRSignInfo.packageName = PaymentConfig.PACKAGE_NAME;
                getALiPayQRSignInfo.accessToken = PaymentConfig.NPUser.accessToken;
                SelectedProduct.ThisProduct.price.ToString();
                if (SelectedProduct.Price.Contains("￥"))
                {
                    SelectedProduct.Price.Replace("￥", "");
                }
                string body = Utils.GetInstallDateTime().ToString("yyyy-MM-dd HH:mm:ss") + "-" + Utils.GetUpdateDateTime().ToString("yyyy-MM-dd HH:mm:ss");
                getALiPayQRSignInfo.body = body;
                getALiPayQRSignInfo.timestamp = Utils.GetTimeStamp();
                getALiPayQRSignInfo.head = new Head();
                getALiPayQRSignInfo.head.flavorName = "windows";
                getALiPayQRSignInfo.head.packagename = PaymentConfig.PACKAGE_NAME;
                getALiPayQRSignInfo.head.versioncode = PaymentConfig.Lantanex_AUTH_PackageVersionCode;
                // Unlike the one-off payments, this signature also covers the user id, the renewal
                // single amount and the package name, all of which must match what is sent.
                getALiPayQRSignInfo.sign = Utils.GetAliPaySign(PaymentConfig.NPUser.realUserId, SelectedProduct.ThisProduct.productInfoRenew.singleAmount, getALiPayQRSignInfo.noncestr, PaymentConfig.PACKAGE_NAME, getALiPayQRSignInfo.timestamp, PaymentConfig.KEY);
                getALiPayQRSignInfo.channelName = Utils.GetDescription(PaymentConfig.ServicesPlatform);

                // Billing terms come only from productInfoRenew; the displayed Price is not part
                // of this request.
                getALiPayQRSignInfo.singleAmount = SelectedProduct.ThisProduct.productInfoRenew.singleAmount;
                getALiPayQRSignInfo.periodType = SelectedProduct.ThisProduct.productInfoRenew.periodType;
                getALiPayQRSignInfo.period = SelectedProduct.ThisProduct.productInfoRenew.period;
                getALiPayQRSignInfo.subMerchantName = SelectedProduct.ThisProduct.productInfoRenew.subMerchantName;
                getALiPayQRSignInfo.subMerchantServiceName = SelectedProduct.ThisProduct.productInfoRenew.subMerchantServiceName;
                getALiPayQRSignInfo.subMerchantServiceDescription = SelectedProduct.ThisProduct.productInfoRenew.subMerchantServiceDescription;
                string requestJson = JsonConvert.SerializeObject(getALiPayQRSignInfo);
                string aLiPaySignQRURL = PaymentConfig.ALIPAYSIGNURL;
                Utils.SendHttpRequest(aLiPaySignQRURL, requestJson, "application/json");
                ALiPaySignQRInfo aLiPaySignQRInfo = JsonConvert.DeserializeObject<ALiPaySignQRInfo>(Utils.SendHttpRequest(aLiPaySignQRURL, requestJson, "application/json"));
                // The server returns the image itself as base64 rather than a URL to encode, so no
                // QR encoding happens here.
                BitmapImage bitmapImage = Utils.ConvertBase64ToImage(aLiPaySignQRInfo.data.signOrQrCode);
                SelectedProduct.WechatQRSource = bitmapImage;
                SelectedProduct.AliQRSource = bitmapImage;
                // The order is registered only when the server supplies a trade number;
                // PaymentConfig.OrderNumber is left unchanged in this method.
                if (!string.IsNullOrEmpty(aLiPaySignQRInfo.data.outTradeNo))
                {
                    AddOrder(aLiPaySignQRInfo.data.outTradeNo);
                }
                return bitmapImage;
            }
            catch (Exception)
            {
                return BitmapToBitmapImage(TransCode("https://www.vendor.example/cn/", 5, 10));
            }
        }

        /// <summary>
        /// Converts an object's readable public instance properties into a name-to-value map for
        /// ad-hoc JSON. Any exception, such as a null obj reaching GetType, makes it return null
        /// instead of throwing.
        /// </summary>
        public static Dictionary<string, object> ObjectToMap(object obj, bool isIgnoreNull = false)
        {
            try
            {
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                PropertyInfo[] properties = obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                foreach (PropertyInfo propertyInfo in properties)
                {
                    MethodInfo getMethod = propertyInfo.GetGetMethod();
                    // The getter runs once for the null test and again for the stored value; with
                    // isIgnoreNull false every readable property is kept, including nulls.
                    if (!(getMethod == null) && getMethod.IsPublic && (getMethod.Invoke(obj, new object[0]) != null || !isIgnoreNull))
                    {
                        dictionary.Add(propertyInfo.Name, getMethod.Invoke(obj, new object[0]));
                    }
                }
                return dictionary;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Converts a GDI+ Bitmap into a WPF BitmapImage that can be bound from any thread.
        /// </summary>
        public static BitmapImage BitmapToBitmapImage(Bitmap bitmap)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Encoding to PNG keeps the image lossless, which keeps QR module edges sharp.
                bitmap.Save(memoryStream, ImageFormat.Png);
                // Save leaves the stream at its end; without rewinding, the decoder would read
                // nothing.
                memoryStream.Position = 0L;
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                // OnLoad makes EndInit decode the whole stream at once, which is what allows the
                // MemoryStream to be disposed when the using block ends.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = memoryStream;
                bitmapImage.EndInit();
                // Freezing makes the image read-only so it can be handed to the UI thread from a
                // background task.
                bitmapImage.Freeze();
                return bitmapImage;
            }
        }

        /// <summary>
        /// Wraps Utils.Code so that an encoding failure gives null rather than an exception;
        /// callers must handle the null themselves.
        /// </summary>
        public static Bitmap TransCode(string msg, int version, int pixel)
        {
            try
            {
                return Utils.Code(msg, version, pixel);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Orders the product list by the online price table when AbPriceDic has been loaded and by
        /// the local prices otherwise.
        /// </summary>
        public static TorlaVexProductResponse SortOnceMonthOnlineOrOutLinePrice(TorlaVexProductResponse result)
        {
            try
            {
                if (AbPriceDic != null)
                {
                    result = Utils.SortOnlinePrice(result);
                    return result;
                }
                result = Utils.SortLocationPrice(result);
                return result;
            }
            catch (Exception)
            {
                // If the chosen sort throws, the local sort is tried once more; an exception from
                // that retry is not caught here.
                result = Utils.SortLocationPrice(result);
                return result;
            }
        }

        /// <summary>
        /// Refreshes the user's VIP state on a thread-pool thread and reports whether the lookup
        /// succeeded.
        /// </summary>
        public static Task<bool> GetUserInfo()
        {
            return Task.Run(async delegate
            {
                bool result = false;
                if (PayServicesPlatform.LenovoIntermodal == PaymentConfig.ServicesPlatform)
                {
                    // On the LenovoIntermodal platform the lookup is skipped and false is returned
                    // when no LenovoID is stored yet.
                    if (!string.IsNullOrEmpty(LyUserInfo.Instance.LenovoID))
                    {
                        result = GetNewLeveModeUserInfo();
                    }
                }
                else
                {
                    // Every other platform goes through the TorlaVex VIP state check instead.
                    result = GetNewCheckTorlaVexVipState();
                }
                return result;
            });
        }
    }
}
