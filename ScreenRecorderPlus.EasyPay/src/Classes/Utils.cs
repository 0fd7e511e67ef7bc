/*
 * Static helpers for a payment flow: building signed price requests for a remote pricing endpoint,
 * rewriting the prices that come back, posting user feedback, and small conversions for QR codes,
 * images, hashes and enum descriptions. Each price request draws a fresh nonce and timestamp and
 * signs them with GetSign. It then picks a set of function ids from PaymentConfig.ServicesPlatform
 * and flags on EasyPayHelper, and posts the JSON through SendHttpRequest. The sort and config
 * methods take such a response or a product view model and overwrite prices in place, either with
 * fixed numbers or with A/B values read from EasyPayHelper.AbPriceDic through ConfigOnLineValue
 * and isCanConfigPrice. PaymentConfig.TimeRemaining is shared state: several price paths read it,
 * and some overwrite it before deciding.
 */
using Windows.Services.Store;
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System;
using QRCoder;
using System.Linq;
using Newtonsoft.Json;
using System.Windows.Media.Imaging;
using static QRCoder.QRCodeGenerator;
using ScreenRecorderPlus.EasyPay.Configs;
using System.Reflection;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.ViewModels.TorlaVex;
using Windows.Data.Json;
using System.Runtime.InteropServices;

namespace ScreenRecorderPlus.EasyPay.Classes
{
    public static class Utils
    {
        /// <summary>
        /// WinINet option that ends the current browser session and discards the session cookies
        /// held in memory. It takes no buffer, so InternetSetOption is called with IntPtr.Zero and
        /// a length of 0 for it.
        /// </summary>
        public const int INTERNET_OPTION_END_BROWSER_SESSION = 42;

        /// <summary>
        /// 调用8.0cookie清空内存数据
        /// </summary>
        /// <param name="hInternet"></param>
        /// <param name="dwOption"></param>
        /// <param name="lpBuffer"></param>
        /// <param name="lpdwBufferLength"></param>
        /// <returns></returns>
        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int lpdwBufferLength);


        /// <summary>
        /// Creation time of the file at PaymentConfig.newConfigPath, as milliseconds since the Unix
        /// epoch. The local DateTime brings the machine's offset into DateTimeOffset, so the number
        /// is a true UTC-based instant and not local wall-clock time.
        /// </summary>
        public static long GetInstallTime()
        {
            return new DateTimeOffset(GetInstallDateTime()).ToUnixTimeMilliseconds();
        }
        /// <summary>
        /// 获取应用更新时间 ， 判断依据是创建时间，与修改时间，
        /// 如果公司做的发布，那么运行的文件会被创建老的日期
        /// 系统网络版下载的运行时间为日新月异的。
        /// 本代码的主要目的是为了做公测版和正式版的区分 ， 获取更新时间戳后与发版时间做对比，发版时间之前就是公测版
        /// 发版之后就是正式版
        /// </summary>
        /// <returns></returns>
        public static long GetUpdateTime()
        {
            // Same millisecond conversion as GetInstallTime, applied to whichever of the two
            // creation times GetUpdateDateTime picks.
            return new DateTimeOffset(GetUpdateDateTime()).ToUnixTimeMilliseconds();
        }
        /// <summary>
        /// 获取应用安装时间
        /// </summary>
        /// <returns></returns>
        public static System.DateTime GetInstallDateTime()
        {

            // File.GetCreationTime does not throw for a missing file. It returns a fixed
            // placeholder time far in the past, so a missing config file yields the earliest
            // possible value instead of an error.
            return System.IO.File.GetCreationTime(PaymentConfig.newConfigPath);
        }
        /// <summary>
        /// 获取应用更新时间 ， 判断依据是创建时间，与修改时间，
        /// 如果公司做的发布，那么运行的文件会被创建老的日期
        /// 系统网络版下载的运行时间为日新月异的。
        /// 本代码的主要目的是为了做公测版和正式版的区分 ， 获取更新时间戳后与发版时间做对比，发版时间之前就是公测版
        /// 发版之后就是正式版
        /// 
        /// 增加第二版判断方式： 之前的方式存在错误， 如果用户下载的版本如果是发版时间，则判断错误
        /// 第二版判断方式如下：
        /// 判断安装时间与修改时间 ， 安装时间如果大于修改时间则取安装时间
        /// 
        /// </summary>
        /// <returns></returns>
        public static System.DateTime GetUpdateDateTime()
        {
            // Only creation times are compared; last-write times are never read. The executable's
            // creation time is the baseline, and the config file's time replaces it only when it
            // is strictly later. Example: exe at 10:00 and config at 10:05 gives 10:05; exe at
            // 10:05 and config at 10:00 gives 10:05. A missing config file gives the placeholder
            // past time, so it never wins.
            System.DateTime file = System.IO.File.GetCreationTime(System.Windows.Forms.Application.ExecutablePath);
            if (GetInstallDateTime() > file)
            {
                // GetInstallDateTime is called again here instead of being reused, so the file
                // system is queried a second time.
                return GetInstallDateTime();
            }
            else
            {
                return file;
            }
        }
        /// <summary>
        /// 获取本机内在IP地址
        /// </summary>
        /// <returns></returns>
        public static IPAddress GetInternalIP()
        {
            // Walks the adapters in the order the system reports them and returns the first IPv4
            // unicast address it finds. Operational status and adapter type are not checked, so
            // that order alone decides the result. A machine with only IPv6 addresses gets null.
            foreach (System.Net.NetworkInformation.NetworkInterface networkInterface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (System.Net.NetworkInformation.UnicastIPAddressInformation addrInfo in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    if (addrInfo.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        return addrInfo.Address;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// 获取微软商店产品的价格
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public static double GetStoreProductAmount(StoreProduct product)
        {
            // Reads the list price from the Store's extended JSON along
            // DisplaySkuAvailabilities[0].Availabilities[0].OrderManagementData.Price.ListPrice,
            // so it always takes the first SKU and the first availability. A missing key, an empty
            // array or a value of another JSON type makes the Windows.Data.Json calls throw, and
            // nothing here catches it.
            return ((IDictionary<string, IJsonValue>)((IDictionary<string, IJsonValue>)((IDictionary<string, IJsonValue>)((IList<IJsonValue>)((IDictionary<string, IJsonValue>)((IList<IJsonValue>)((IDictionary<string, IJsonValue>)JsonObject.Parse(product.ExtendedJsonData))["DisplaySkuAvailabilities"].GetArray())[0].GetObject())["Availabilities"].GetArray())[0].GetObject())["OrderManagementData"].GetObject())["Price"].GetObject())["ListPrice"].GetNumber();
        }
        /// <summary>
        /// 获取微软商店产品对应的类型
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public static int GetMicroSoftStoreProductKind(StoreProduct product)
        {
            int kind = 0;
            // StoreId is matched as an exact string, case included. Ids not listed keep kind at 0,
            // so an unknown product returns 0 instead of throwing.
            switch (product.StoreId)
            {
                case "9MTCMCS74FDL": kind = (int)TorlaVexPayKind.WPModel; break;
                case "9PCGHQZHT4W8": kind = (int)TorlaVexPayKind.WPModelAtYear; break;
                case "9N6DDL5BP248": kind = (int)TorlaVexPayKind.WPAtModelSaleMonth; break;
                case "9N9H2F33HRBK": kind = (int)TorlaVexPayKind.WPAtModelSaleQuarter; break;
            }
            return kind;
        }
        /// <summary>
        /// 位图转位图源
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static BitmapImage BitmapToBitmapImage(Bitmap bitmap)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The bitmap is re-encoded as PNG into memory so that the WPF decoder can read it.
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                // Saving leaves the stream positioned at its end. Without the reset the decoder
                // would find no data.
                ms.Position = 0;
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // OnLoad makes EndInit decode the whole stream at once. That is what lets the
                // using block dispose the MemoryStream before the image is ever displayed.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
                // Freezing makes the image read-only, so it can be used on a thread other than the
                // one that created it.
                image.Freeze();
                return image;
            }
        }
        /// <summary>
        /// Encodes msg as UTF-8 with a byte-order mark and an ECI marker, at error-correction level
        /// M and at the requested QR version; QRCoder treats -1 as the smallest version that fits,
        /// and throws when msg does not fit the version requested. The image uses pixel pixels per
        /// module plus a 4-module quiet zone on each side. Example: version 5 (37 modules) at pixel
        /// 4 gives (37 + 8) x 4 = 180 pixels square. With a null icon, the 32 and 2 icon arguments
        /// change nothing.
        /// </summary>
        public static Bitmap Code(string msg, int version, int pixel)
        {
            QRCodeGenerator generator = new QRCodeGenerator();
            QRCode qrCode = new QRCode(generator.CreateQrCode(msg, ECCLevel.M, true, true, EciMode.Utf8, version));
            return qrCode.GetGraphic(pixel, Color.Black, Color.White, null, 32, 2, true);
        }

        /// <summary>
        /// Level Q, default encoding and automatic version, drawn at 10 pixels per module in black
        /// on white with the quiet zone.
        /// </summary>
        public static Bitmap CodeHeight(string msg)
        {
            QRCodeGenerator generator = new QRCodeGenerator();
            QRCode qrCode = new QRCode(generator.CreateQrCode(msg, ECCLevel.Q, false, false, EciMode.Default, -1));
            return qrCode.GetGraphic(10);
        }

        /// <summary>
        /// Same encoding as CodeHeight (level Q, automatic version), drawn at 20 pixels per module.
        /// </summary>
        public static Bitmap LenveoCode(string msg, int pixel)
        {
            QRCodeGenerator generator = new QRCodeGenerator();
            QRCode qrCode = new QRCode(generator.CreateQrCode(msg, ECCLevel.Q, false, false, EciMode.Default, -1));
            return qrCode.GetGraphic(20);
        }

        /// <summary>
        /// 根据指定的套装数量获取价格信息
        /// </summary>
        /// <returns></returns>
        public static TorlaVexProductResponse GetTorlaVexProductInfos(bool isRetain = false)
        {
            // 标识产生一个微秒字符串
            string noncestr = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
            // 时间戳
            string timestamp = GetTimeStamp();
            // 产生sign
            string sign = GetSign(noncestr, timestamp, PaymentConfig.KEY);
            // Guid.ToString() gives 36 characters including four hyphens, so removing them leaves
            // exactly 32 hex digits. The Substring above therefore keeps the whole value. The
            // nonce, the timestamp and the sign are computed once and shared by every branch.
            // Because sign is derived from noncestr and timestamp, the three must go into the body
            // together and unchanged.
            string postDataStr = null;
            GetTorlaVexPricesModel value = new GetTorlaVexPricesModel(); ;

            // Every case fills the same four signing fields and differs only in functionIds, the
            // ids whose prices are requested. The ids are sent in the order written. Platforms not
            // listed reach the default case, which sends no functionIds key at all.
            switch (PaymentConfig.ServicesPlatform)
            {
                case PayServicesPlatform.Put:
                    value.packageName = PaymentConfig.PACKAGE_NAME;
                    value.noncestr = noncestr;
                    value.timestamp = timestamp;
                    value.sign = sign;
                    // This three-id list is also used by several later cases that do no role or
                    // time checks.
                    value.functionIds = new string[] { "0086", "0088", "0370" };
                    postDataStr = JsonConvert.SerializeObject(value);
                    break;
                case PayServicesPlatform.Huawei:
                    value.packageName = PaymentConfig.PACKAGE_NAME;
                    value.noncestr = noncestr;
                    value.timestamp = timestamp;
                    value.sign = sign;
                    // A role of "b" selects a fixed list and skips the time-window test below.
                    if ("b".Equals(EasyPayHelper.UsetRole))
                    {
                        //测试组
                        value.functionIds = new string[] { "0086", "0234", "0088" };
                    }
                    else
                    {
                        // The window is strictly between two days ago and zero. A TimeRemaining of
                        // minus one day picks the first list. Zero, any positive value, or minus
                        // three days picks the second. Several later cases use the same test with
                        // their own ids.
                        if (PaymentConfig.TimeRemaining < TimeSpan.FromSeconds(0) && PaymentConfig.TimeRemaining > TimeSpan.FromDays(-2))
                        {
                            //套装
                            value.functionIds = new string[] { "0240", "0092", "0093" };
                        }
                        else
                        {
                            //套装
                            value.functionIds = new string[] { "0090", "0240", "0092" };
                        }
                    }
                    postDataStr = JsonConvert.SerializeObject(value);
                    break;
                case PayServicesPlatform.Lenovo:
                    value.packageName = PaymentConfig.PACKAGE_NAME;
                    value.noncestr = noncestr;
                    value.timestamp = timestamp;
                    value.sign = sign;
                    // Same two-day window rule as above, with this platform's ids.
                    if (PaymentConfig.TimeRemaining < TimeSpan.FromSeconds(0) && PaymentConfig.TimeRemaining > TimeSpan.FromDays(-2))
                    {
                        value.functionIds = new string[] { "0244", "0096", "0097" };
                    }
                    else
                    {
                        value.functionIds = new string[] { "0094", "0244", "0096" };
                    }

                    postDataStr = JsonConvert.SerializeObject(value);
                    break;
                case PayServicesPlatform.Tencent:
                    value.packageName = PaymentConfig.PACKAGE_NAME;
                    value.noncestr = noncestr;
                    value.timestamp = timestamp;
                    value.sign = sign;
                    value.functionIds = new string[] { "0098", "0241", "0100" };
                    postDataStr = JsonConvert.SerializeObject(value);
                    break;
                case PayServicesPlatform.Kingsoft:
                    value.packageName = PaymentConfig.PACKAGE_NAME;
                    value.noncestr = noncestr;
                    value.timestamp = timestamp;
                    value.sign = sign;
                    if (PaymentConfig.TimeRemaining < TimeSpan.FromSeconds(0) && PaymentConfig.TimeRemaining > TimeSpan.FromDays(-2))
                    {
                        value.functionIds = new string[] { "0103", "0104", "0105" };
                    }
                    else
                    {
                        value.functionIds = new string[] { "0102", "0242", "0104" };
                    }
                    postDataStr = JsonConvert.SerializeObject(value);
                    break;
                case PayServicesPlatform.Onlinedown:
                    value.packageName = PaymentConfig.PACKAGE_NAME;
                    value.noncestr = noncestr;
                    value.timestamp = timestamp;
                    value.sign = sign;
                    if (PaymentConfig.TimeRemaining < TimeSpan.FromSeconds(0) && PaymentConfig.TimeRemaining > TimeSpan.FromDays(-2))
                    {
                        value.functionIds = new string[] { "0243", "0108", "0109" };
                    }
                    else
                    {
                        value.functionIds = new string[] { "0106", "0243", "0108" };
                    }
                    postDataStr = JsonConvert.SerializeObject(value);
                    break;
                case PayServicesPlatform.Qihu360:
                    value.packageName = PaymentConfig.PACKAGE_NAME;
                    value.noncestr = noncestr;
                    value.timestamp = timestamp;
                    value.sign = sign;
                    if (PaymentConfig.TimeRemaining < TimeSpan.FromSeconds(0) && PaymentConfig.TimeRemaining > TimeSpan.FromDays(-2))
                    {
                        value.functionIds = new string[] { "0236", "0237", "0239" };
                    }
                    else
                    {
                        value.functionIds = new string[] { "0236", "0237", "0238" };
                    }
                    postDataStr = JsonConvert.SerializeObject(value);
                    break;
                case PayServicesPlatform.Official:
                    value.packageName = PaymentConfig.PACKAGE_NAME;
                    value.noncestr = noncestr;
                    value.timestamp = timestamp;
                    value.sign = sign;
                    if (PaymentConfig.TimeRemaining < TimeSpan.FromSeconds(0) && PaymentConfig.TimeRemaining > TimeSpan.FromDays(-2))
                    {
                        value.functionIds = new string[] { "0235", "0112", "0113" };
                    }
                    else
                    {
                        value.functionIds = new string[] { "0110", "0235", "0112" };
                    }
                    postDataStr = JsonConvert.SerializeObject(value);
                    break;
                case PayServicesPlatform.SEM:
                    value.packageName = PaymentConfig.PACKAGE_NAME;
                    value.noncestr = noncestr;
                    value.timestamp = timestamp;
                    value.sign = sign;
                    value.functionIds = new string[] { "0086", "0088", "0370" };
                    postDataStr = JsonConvert.SerializeObject(value);
                    break;
                case PayServicesPlatform.QH360SEM:
                    value.packageName = PaymentConfig.PACKAGE_NAME;
                    value.noncestr = noncestr;
                    value.timestamp = timestamp;
                    value.sign = sign;
                    //默认
                    value.functionIds = new string[] { "0086", "0088", "0370" };
                    // The default list set just above is replaced when
                    // PaymentConfig.IsRecorderMaster is true, so that flag wins over the default.
                    if (PaymentConfig.IsRecorderMaster)
                    {
                        //三个价格
                        value.functionIds = new string[] { "0417", "0416", "0415" };
                    }
                    postDataStr = JsonConvert.SerializeObject(value);
                    break;
                case PayServicesPlatform.LenovoIntermodal:
                    value.packageName = PaymentConfig.PACKAGE_NAME;
                    value.noncestr = noncestr;
                    value.timestamp = timestamp;
                    value.sign = sign;
                    // Any exception raised while reading the EasyPayHelper flags or computing the
                    // time span lands in the catch. The catch sends the same three default ids as
                    // the ordinary path.
                    try
                    {
                        if ("b".Equals(EasyPayHelper.ABLenovoNewVip))
                        {
                            value.functionIds = new string[] { "0384", "0385", "0386", "0435" };
                        }
                        else
                        {

                            // This overwrites the shared PaymentConfig.TimeRemaining with the time
                            // left until EasyPayHelper.Double12EndTime. Any code that reads
                            // TimeRemaining later sees this value, not the one set before. Only a
                            // positive span leads to the role checks below; zero or a negative
                            // span uses the default ids.
                            PaymentConfig.TimeRemaining = EasyPayHelper.SetLevenoUniConfigTimeSpan(EasyPayHelper.Double12EndTime);
                            if (PaymentConfig.TimeRemaining > TimeSpan.FromSeconds(0))
                            {
                                // The roles are checked in order. "a" on Double12ActiveRole gives
                                // the default ids. Otherwise "c" on RandomUserRole gives a list
                                // with different ids, and any other value gives the default.
                                if ("a".Equals(EasyPayHelper.Double12ActiveRole))
                                {
                                    value.functionIds = new string[] { "0384", "0385", "0386" };
                                }
                                else
                                {
                                    if ("c".Equals(EasyPayHelper.RandomUserRole))
                                    {
                                        value.functionIds = new string[] { "0435", "0436", "0386" };
                                    }
                                    else
                                    {
                                        value.functionIds = new string[] { "0384", "0385", "0386" };
                                    }
                                }
                            }
                            else
                            {
                                value.functionIds = new string[] { "0384", "0385", "0386" };
                            }
                        }

                    }
                    catch (Exception)
                    {
                        value.functionIds = new string[] { "0384", "0385", "0386" };
                    }
                    postDataStr = JsonConvert.SerializeObject(value);
                    break;
                case PayServicesPlatform.TJ:
                    value.packageName = PaymentConfig.PACKAGE_NAME;
                    value.noncestr = noncestr;
                    value.timestamp = timestamp;
                    value.sign = sign;
                    value.functionIds = new string[] { "0086", "0088", "0370" };
                    postDataStr = JsonConvert.SerializeObject(value);
                    break;
                case PayServicesPlatform.OB:
                    value.packageName = PaymentConfig.PACKAGE_NAME;
                    value.noncestr = noncestr;
                    value.timestamp = timestamp;
                    value.sign = sign;
                    value.functionIds = new string[] { "0086", "0088", "0370" };
                    postDataStr = JsonConvert.SerializeObject(value);
                    break;
                case PayServicesPlatform.ALD:
                    value.packageName = PaymentConfig.PACKAGE_NAME;
                    value.noncestr = noncestr;
                    value.timestamp = timestamp;
                    value.sign = sign;
                    value.functionIds = new string[] { "0086", "0088", "0370" };
                    postDataStr = JsonConvert.SerializeObject(value);
                    break;
                case PayServicesPlatform.QihuIntermodal:
                    value.packageName = PaymentConfig.PACKAGE_NAME;
                    value.noncestr = noncestr;
                    value.timestamp = timestamp;
                    value.sign = sign;
                    value.functionIds = new string[] { "0624", "0625", "0623" };
                    postDataStr = JsonConvert.SerializeObject(value);
                    break;
                case PayServicesPlatform.YS2345:
                    value.packageName = PaymentConfig.PACKAGE_NAME;
                    value.noncestr = noncestr;
                    value.timestamp = timestamp;
                    value.sign = sign;
                    if (PaymentConfig.TimeRemaining < TimeSpan.FromSeconds(0) && PaymentConfig.TimeRemaining > TimeSpan.FromDays(-2))
                    {
                        value.functionIds = new string[] { "0931", "0933", "0934" };
                    }
                    else
                    {
                        value.functionIds = new string[] { "0931", "0933", "0934" };
                    }
                    postDataStr = JsonConvert.SerializeObject(value);
                    break;
                case PayServicesPlatform.BaoYing:
                    value.packageName = PaymentConfig.PACKAGE_NAME;
                    value.noncestr = noncestr;
                    value.timestamp = timestamp;
                    value.sign = sign;
                    value.functionIds = new string[] { "01135", "01137", "01138" };
                    postDataStr = JsonConvert.SerializeObject(value);
                    break;
                default:
                    // The fallback body holds only the four signing fields, with keys spelled like
                    // the model fields set in the other cases.
                    Dictionary<string, string> defaultDic = new Dictionary<string, string>
                    {
                        { "packageName", PaymentConfig.PACKAGE_NAME },
                        { "noncestr", noncestr },
                        { "timestamp", timestamp },
                        { "sign", sign }
                    };
                    postDataStr = JsonConvert.SerializeObject(defaultDic);
                    break;
            }

            // SendHttpRequest throws on a network failure or an HTTP error status, and nothing
            // here catches it, so the exception reaches the caller. A body that does not fit
            // TorlaVexProductResponse makes DeserializeObject throw as well.
            return JsonConvert.DeserializeObject<TorlaVexProductResponse>(SendHttpRequest(PaymentConfig.GETPRICEURL, postDataStr, "application/json"));
        }

        /// <summary>
        /// 获取保留一次的价格
        /// </summary>
        /// <returns></returns>
        public static TorlaVexProductResponse GetKeepOncePrice()
        {
            // 标识产生一个微秒字符串
            string noncestr = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
            // 时间戳
            string timestamp = GetTimeStamp();
            // 产生sign
            string sign = GetSign(noncestr, timestamp, PaymentConfig.KEY);
            // The signing fields are built as in GetTorlaVexProductInfos; only functionIds differ.
            // The tests below run in order and the first match wins: the two platform checks come
            // before PaymentConfig.IsRecorderMaster, and IsRecorderMaster comes before the default
            // pair.
            string postDataStr = null;
            GetTorlaVexPricesModel value = new GetTorlaVexPricesModel();
            value.packageName = PaymentConfig.PACKAGE_NAME;
            value.noncestr = noncestr;
            value.timestamp = timestamp;
            value.sign = sign;

            if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal)
            {
                // On this platform, "b" on ABLenovoLimit requests two ids and any other value
                // requests one.
                if ("b".Equals(EasyPayHelper.ABLenovoLimit))
                {
                    //联想新版保留一次
                    value.functionIds = new string[] { "0383", "0387" };
                }
                else
                {
                    value.functionIds = new string[] { "0383" };
                }
            }
            else if (PaymentConfig.ServicesPlatform == PayServicesPlatform.QihuIntermodal)
            {
                value.functionIds = new string[] { "0622" };
            }
            else if (PaymentConfig.IsRecorderMaster)
            {
                value.functionIds = new string[] { "0412", "0413" };
            }
            else
            {
                //两个默认
                value.functionIds = new string[] { "0374", "0111" };
                // The default pair set above stays only when no branch below replaces it. For
                // these three platforms, "b" on ABLenovoLimit picks a two-id list for each
                // platform and any other value picks a one-id list. In the "b" case the first
                // platform in the test gets the same pair as the default.
                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.Lenovo || PayServicesPlatform.YS2345 == PaymentConfig.ServicesPlatform || PayServicesPlatform.BaoYing == PaymentConfig.ServicesPlatform)
                {
                    if ("b".Equals(EasyPayHelper.ABLenovoLimit))
                    {
                        if (PayServicesPlatform.YS2345 == PaymentConfig.ServicesPlatform)
                        {
                            value.functionIds = new string[] { "0935", "0940" };
                        }
                        else if (PayServicesPlatform.BaoYing == PaymentConfig.ServicesPlatform)
                        {
                            value.functionIds = new string[] { "01140", "01139" };
                        }
                        else
                        {
                            value.functionIds = new string[] { "0374", "0111" };
                        }

                    }
                    else
                    {
                        if (PayServicesPlatform.YS2345 == PaymentConfig.ServicesPlatform)
                        {
                            value.functionIds = new string[] { "0935" };
                        }
                        else if (PaymentConfig.ServicesPlatform == PayServicesPlatform.BaoYing)
                        {
                            value.functionIds = new string[] { "01139" };
                        }
                        else
                        {
                            value.functionIds = new string[] { "0374" };
                        }
                    }

                }
                else
                {
                    // For every platform not handled above, "b" on AbOnceTest narrows the request
                    // to the second id of the default pair.
                    if (!string.IsNullOrEmpty(EasyPayHelper.AbOnceTest) && "b".Equals(EasyPayHelper.AbOnceTest))
                    {
                        value.functionIds = new string[] { "0111" };
                    }
                }
            }
            postDataStr = JsonConvert.SerializeObject(value);
            // Errors propagate just as in GetTorlaVexProductInfos, since nothing here catches
            // them.
            return JsonConvert.DeserializeObject<TorlaVexProductResponse>(SendHttpRequest(PaymentConfig.GETPRICEURL, postDataStr, "application/json"));
        }
        /// <summary>
        /// 指定价格
        /// </summary>
        /// <returns></returns>
        public static TorlaVexProductResponse GetSpecifyPrice()
        {
            // Any failure, including HTTP errors, returns null. GetTorlaVexProductInfos throws
            // instead.
            try
            {
                string PriceType = string.Empty;
                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.BaoYing)
                {
                    PriceType = "01136";
                }
                else
                {
                    PriceType = "01136";
                }

                // 标识产生一个微秒字符串
                string noncestr = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
                // 时间戳
                string timestamp = GetTimeStamp();
                // 产生sign
                string sign = GetSign(noncestr, timestamp, PaymentConfig.KEY);
                string postDataStr = null;
                GetTorlaVexPricesModel value = new GetTorlaVexPricesModel();
                value.packageName = PaymentConfig.PACKAGE_NAME;
                value.noncestr = noncestr;
                value.timestamp = timestamp;
                value.sign = sign;
                value.functionIds = new string[] { PriceType };
                postDataStr = JsonConvert.SerializeObject(value);
                return JsonConvert.DeserializeObject<TorlaVexProductResponse>(SendHttpRequest(PaymentConfig.GETPRICEURL, postDataStr, "application/json"));
            }
            catch (Exception e)
            {
                // The exception is discarded, so a caller cannot tell a network failure from a bad
                // response; both give null.
                return null;
            }
        }
        #region 辅助方法
        /// <summary>
        /// 暂时忽略异常
        /// </summary>
        /// <param name="webBrowser"></param>
        /// <param name="hide"></param>
        public static void SuppressScriptErrors(WebBrowser webBrowser, bool hide)
        {
            // Reads the private ActiveX field of the WPF WebBrowser by reflection, because the
            // control has no public setting for script errors. If the field does not exist or has
            // not been set yet, the method returns without any effect.
            FieldInfo fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);

            if (fiComWebBrowser == null)
                return;

            object objComWebBrowser = fiComWebBrowser.GetValue(webBrowser);

            if (objComWebBrowser == null)
                return;

            // The property is set late-bound on the COM object. Silent set to true stops the
            // browser from showing script error dialogs, and false lets them show again.
            objComWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { hide });

        }
        /// <summary>
        /// url字符串转16进制
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string UrlEncode(string str)
        {
            // Escapes every byte of the UTF-8 form as % plus two lowercase hex digits, letters and
            // digits included. Example: "A é" gives "%41%20%c3%a9". An empty string gives an empty
            // result, and null makes GetBytes throw.
            StringBuilder sb = new StringBuilder();
            byte[] byStr = System.Text.Encoding.UTF8.GetBytes(str); //默认是System.Text.Encoding.Default.GetBytes(str)  
            for (int i = 0; i < byStr.Length; i++)
                sb.Append("%" + byStr[i].ToString("x2"));

            return sb.ToString();
        }
        /// <summary>
        /// 调整选项服务器
        /// </summary>
        /// <param name="feedBack"></param>
        /// <param name="contactInfo"></param>
        /// <param name="applicationName"></param>
        /// <param name="packageName"></param>
        /// <param name="deviceName"></param>
        /// <param name="deviceId"></param>
        /// <param name="appVersion"></param>
        /// <param name="location"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public static string SendFeedBack2Server(string feedBack, string contactInfo, string applicationName, string packageName, string deviceName, string deviceId, string appVersion, string location, string language)
        {
            // The key names form the request contract, and product_type is always "Windows".
            // comments_date is local time written as year-month-day with a 24-hour clock.
            Dictionary<string, string> feedBackDic = new Dictionary<string, string>();
            string dateTimeStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            feedBackDic.Add("product_name", applicationName);
            feedBackDic.Add("package_name", packageName);
            feedBackDic.Add("device_type", deviceName);
            feedBackDic.Add("comments", feedBack);
            feedBackDic.Add("comments_date", dateTimeStr);
            feedBackDic.Add("device_id", deviceId);
            feedBackDic.Add("product_version", appVersion);
            feedBackDic.Add("region", location);
            feedBackDic.Add("product_language", language);
            feedBackDic.Add("feedback_email", contactInfo);
            feedBackDic.Add("product_type", "Windows");
            // SendHttpRequest exceptions are not caught here; the four-argument overload catches
            // them. The reply is read as a flat JSON object of strings. The value under "code" is
            // returned, or null when that key is absent.
            Dictionary<string, string> responseDic = JsonConvert.DeserializeObject<Dictionary<string, string>>(SendHttpRequest("https://feedback.example/Statistics_branch/transit/addData", JsonConvert.SerializeObject(feedBackDic), "application/json"));
            if (responseDic.ContainsKey("code"))
            {
                return responseDic["code"];
            }
            else
            {
                return null;
            }

        }
        /// <summary>
        /// 获取设备Id
        /// </summary>
        /// <returns></returns>
        private static string GetDeviceId()
        {
            // Takes the UUID of the first Win32_ComputerSystemProduct instance returned by WMI.
            // The result is an empty string when the query returns no instances, when UUID is null
            // (ToString throws and the catch handles it), or when WMI fails.
            try
            {
                string deviceId = "";
                System.Management.SelectQuery selectQuery = new System.Management.SelectQuery("select * from Win32_ComputerSystemProduct");
                using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(selectQuery))
                {                //获取设备标识    
                    foreach (System.Management.ManagementObject product in searcher.Get())
                    {
                        // Disposing the management object here releases it before break leaves the
                        // enumeration.
                        using (product)
                        {
                            deviceId = product["UUID"].ToString();
                            break;
                        }
                    }
                }
                return deviceId;
            }
            catch (Exception)
            {
                return "";
            }

        }

        /// <summary>
        /// 发送反馈信息到服务器
        /// </summary>
        /// <param name="feedbackText"></param>
        /// <param name="contact"></param>
        /// <param name="applicationName"></param>
        /// <param name="version"></param>
        public static string SendFeedBack2Server(string feedbackText, string contact, string applicationName, string version)
        {
            // Each failed check returns null, and so does any exception, so a null result alone
            // does not say why the feedback was not sent. contact may be empty, but when it is
            // given it must pass IsMailFormat.
            try
            {
                //检查反馈内容或联系方式是否为空
                if (string.IsNullOrEmpty(feedbackText))
                    return null;
                //邮箱格式不正确
                if (!string.IsNullOrEmpty(contact) && !IsMailFormat(contact))
                    return null;

                //应用程序名为空
                if (string.IsNullOrEmpty(applicationName))
                    return null;

                //版本号为空
                if (string.IsNullOrEmpty(version))
                    return null;

                // The current thread's CurrentCulture name, such as "zh-CN", fills both the region
                // and the language fields, and "window PC" is sent as the device type.
                return SendFeedBack2Server(feedbackText, contact, applicationName, PaymentConfig.PACKAGE_NAME,
                    "window PC", GetDeviceId(), version,
                    System.Threading.Thread.CurrentThread.CurrentCulture.Name, System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            }
            catch (Exception e)
            {
            }

            return null;
        }

        /// <summary>
        /// 判断一个字符串是否为合法
        /// </summary>
        /// <param name="contact"></param>
        /// <returns></returns>
        public static bool IsMailFormat(string contact)
        {
            for (int i = 0; i < contact.Length; i++)
            {
                //如果包含 ; 则不是一个邮箱地址
                if (';' == contact[i])
                    return false;
            }
            return System.Text.RegularExpressions.Regex.IsMatch(contact, @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*");
        }


        /// <summary>
        /// 开启线程发送post请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="contentType"></param>
        public static string SendHttpRequest(string url, string data, string contentType = "application/json")
        {
            // Posts data as a UTF-8 body with the given content type and returns the whole
            // response body as text. Each call attaches a new empty CookieContainer, so no cookies
            // carry over between requests. Keep-alive is off, so every call opens its own
            // connection. A null data makes GetBytes throw before any request is sent.
            StreamReader sr = null;
            try
            {
                HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;
                webRequest.CookieContainer = new CookieContainer(); webRequest.KeepAlive = false; webRequest.AllowAutoRedirect = true; webRequest.Method = "POST"; webRequest.ContentType = contentType;
                byte[] date = Encoding.UTF8.GetBytes(data);
                // ContentLength has to be set before GetRequestStream. It counts UTF-8 bytes, not
                // characters, so "é" counts as 2.
                webRequest.ContentLength = date.Length;
                Stream stream = webRequest.GetRequestStream();
                stream.Write(date, 0, date.Length);
                stream.Close();
                // GetResponse throws WebException for HTTP error statuses as well as for network
                // failures, and both go to the catch below.
                HttpWebResponse webResponse = (webRequest.GetResponse() as HttpWebResponse);
                sr = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8);
                var json = sr.ReadToEnd();
                sr.Close();
                return json;
            }
            catch (WebException myException)
            {
                // An HTTP error status arrives as a WebException that still carries the response.
                // Its body is read and rethrown as a plain Exception whose message is that body.
                // Callers see the server's error text but lose the status code and the
                // WebException type.
                string sErrorMessage = "";

                // Without any response (a timeout, a failed name lookup, a refused connection)
                // the network error itself goes on.
                if (myException.Response == null)
                {
                    throw;
                }
                using (var response = myException.Response as HttpWebResponse)
                using (var responseStream = response.GetResponseStream())
                using (var streamReader = new StreamReader(responseStream))
                    sErrorMessage = streamReader.ReadToEnd();
                throw new Exception(sErrorMessage);
            }
            finally
            {
                // Closing the reader a second time after the success path does no harm. This also
                // closes it if a throw happens between opening the reader and returning.
                if (sr != null) sr.Close();
            }

        }
        /// <summary>
        /// 发送get方式请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="dic"></param>
        public static String Get(String url, Dictionary<string, string> dic)
        {
            // Appends dic after a "?" as key=value pairs joined by "&", in the dictionary's
            // enumeration order and with no escaping. Example: url "u" with {a:1, b:2} requests
            // "u?a=1&b=2". An empty dic leaves url unchanged, and a null dic throws. Errors from
            // GetResponse, HTTP error statuses included, propagate as WebException.
            String result = "";
            // HttpWebRequest是.NET 框架中的核心类，能够对HTTP行为进行有效的控制，可以根据要求对出请求的各个细节进行控制。我们要获取的内容就是用它来获取的。
            //创建请求对象
            StringBuilder builder = new StringBuilder();
            //拼接url
            builder.Append(url);
            if (dic.Count > 0)
            {
                builder.Append("?");
                int i = 0;
                foreach (var item in dic)
                {
                    if (i > 0)
                        builder.Append("&");
                    builder.AppendFormat("{0}={1}", item.Key, item.Value);
                    i++;
                }
            }

            //创建请求对象
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(builder.ToString());
            //获取响应内容
            using (StreamReader sr = new StreamReader(req.GetResponse().GetResponseStream()))
            {
                result = sr.ReadToEnd();
            }
            return result;


        }
        /// <summary>
        /// 通过Md5加密后在转大写
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string GetMD5WithString(string source)
        {
            // Hashes the UTF-8 bytes of source and writes each of the 16 hash bytes as two hex
            // digits, giving 32 characters. The output is lowercase; GetSign and GetAliPaySign
            // call ToUpper on it themselves.
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] pwdSource = Encoding.UTF8.GetBytes(source);
            byte[] MD5PwdSource = md5.ComputeHash(pwdSource, 0, pwdSource.Length);
            md5.Clear();
            string strResult = string.Empty;
            // Convert.ToString(b, 16) drops a leading zero: byte 0x0a gives "a", and PadLeft(2,
            // '0') turns it back into "0a". Without that padding the hex string would come out
            // shorter and would not match.
            for (int i = 0; i < MD5PwdSource.Length; i++)
            {
                //反编译16进制     方式1
                strResult += Convert.ToString(MD5PwdSource[i], 16).PadLeft(2, '0');
            }
            //方式1
            strResult = strResult.PadLeft(32, '0');

            return strResult;
        }

        /// <summary>
        /// 根据参数生成加密后参数 noncestr  timestamp key
        /// </summary>
        /// <param name="noncestr"></param>
        /// <param name="timestamp"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetSign(string noncestr, string timestamp, string key)
        {
            // The field names, their order and the "&" separators are part of the signature and
            // must match the server exactly. Example: "noncestr=abc&timestamp=1700000000&key=K" is
            // hashed and upper-cased.
            return GetMD5WithString("noncestr=" + noncestr + "&timestamp=" + timestamp + "&key=" + key).ToUpper();
        }

        /// <summary>
        /// 获取Ali支付的签名参数（单独）
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="singleAmount"></param>
        /// <param name="noncestr"></param>
        /// <param name="PackageName"></param>
        /// <param name="timestamp"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetAliPaySign(string userId, string singleAmount, string noncestr, string PackageName, string timestamp, string key)
        {

            // vipType is always 1. Keys are sorted ordinally before joining, and "key=" is
            // appended last, outside the sort. The result is
            // "noncestr=…&packageName=…&timestamp=…&totalAmount=…&userId=…&vipType=1&key=K"
            // ("timestamp" sorts before "totalAmount" because 'i' < 'o").
            Dictionary<string, object> dic = new Dictionary<string, object>
            {
                { "noncestr", noncestr },
                { "packageName",PackageName},
                { "totalAmount", singleAmount},
                { "timestamp", timestamp },
                {"userId",userId },
                { "vipType",1 }
            };
            // AsciiDictionary returns the entries in sorted order. item.Value is formatted through
            // string concatenation, so the int 1 becomes "1" and a null argument becomes an empty
            // value, as in "userId=&".
            Dictionary<string, object> ascDic = AsciiDictionary(dic);
            string aliSign = string.Empty;
            foreach (KeyValuePair<string, object> item in ascDic)
            {
                aliSign += item.Key + "=" + item.Value + "&";
            }
            // The loop leaves a trailing "&", so the separator before key is already in place.
            aliSign += "key=" + key;
            aliSign = Utils.GetMD5WithString(aliSign).ToUpper();
            return aliSign;
        }

        /// <summary>
        /// 对字符串数组Map进行ascii排序
        /// </summary>
        /// <param name="sArray"></param>
        /// <returns></returns>
        public static Dictionary<string, object> AsciiDictionary(Dictionary<string, object> sArray)
        {
            // Sorts the keys with string.CompareOrdinal, which orders by UTF-16 code unit and puts
            // uppercase before lowercase: "b", "A", "a" come out as "A", "a", "b". Values are
            // carried over unchanged, nulls included. The new dictionary is only ever added to, in
            // that order, and the sign methods enumerate it expecting that order.
            Dictionary<string, object> asciiDic = new Dictionary<string, object>();
            String[] arrKeys = sArray.Keys.ToArray();
            Array.Sort(arrKeys, string.CompareOrdinal);
            foreach (var item in arrKeys)
            {
                var value = sArray[item];
                asciiDic.Add(item, value);
            }

            return asciiDic;
        }

        /// <summary>
        /// 把Base64字符串解析成Image
        /// </summary>
        /// <param name="base64"></param>
        /// <returns></returns>
        public static BitmapImage ConvertBase64ToImage(string base64)
        {
            try
            {
                // Invalid Base64 throws FormatException, and bytes that are not a supported image
                // throw from EndInit. Both are written to the console and give null.
                byte[] imageByte = Convert.FromBase64String(base64);
                using (MemoryStream m = new MemoryStream(imageByte))
                {
                    BitmapImage srouce = new BitmapImage();
                    srouce.BeginInit();
                    srouce.StreamSource = m;
                    // CacheOption is set before EndInit, so the image is fully decoded there and
                    // the MemoryStream can be disposed when the using block ends.
                    srouce.CacheOption = BitmapCacheOption.OnLoad;
                    srouce.EndInit();
                    srouce.Freeze();
                    return srouce;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message.ToString());
                return null;
            }
        }
        /// <summary>
        /// A file in the temporary folder named by name and extension, e.g. GetTempPath("Head", ".jpg").
        /// </summary>
        public static string GetTempPath(string name, string extension)
        {
            // Path.Combine only joins strings; the file is neither created nor checked for.
            return Path.Combine(Path.GetTempPath(), name + extension);
        }

        /// <summary>
        /// 获取时间戳
        /// </summary>
        /// <returns></returns>
        public static string GetTimeStamp()
        {
            // Whole seconds since the epoch, from the UTC clock. Convert.ToInt64 rounds half to
            // even rather than truncating: 12.5 s gives 12 and 13.5 s gives 14.
            long num = Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
            return num.ToString();
        }


        /// <summary>
        /// 获取價格描述性
        /// </summary>
        /// <param name="dsp"></param>
        /// <returns></returns>
        public static string GetDescription(TorlaVexPriceEnum dsp)
        {
            // Returns the [Description] text, or the member name when none is set. A value with no
            // named member, such as (TorlaVexPriceEnum)999, makes GetField return null, and the
            // next line throws.
            string name = dsp.ToString();
            var fi = dsp.GetType().GetField(name);
            var attrs = fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attrs.Length == 0)
            {
                return name;
            }
            return ((DescriptionAttribute)attrs[0]).Description;
        }
        /// <summary>
        /// 获取支付方式描述性
        /// </summary>
        /// <param name="dsp"></param>
        /// <returns></returns>
        public static string GetDescription(PayServicesPlatform dsp)
        {
            // Same lookup as the TorlaVexPriceEnum overload: the [Description] text when there is
            // one, otherwise the member name, and a throw for a value with no named member.
            string name = dsp.ToString();
            var fi = dsp.GetType().GetField(name);
            var attrs = fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attrs.Length == 0)
            {
                return name;
            }
            return ((DescriptionAttribute)attrs[0]).Description;
        }
        /// <summary>
        /// 判断缓存授权信息是否存在过期
        /// </summary>
        /// <returns></returns>
        public static bool IsLoginInfoMsgExpir()
        {
            // Every path returns false, so callers always see the cached authorization as not
            // expired.
            try
            {
                //错误时直接返回false

                return false;
            }
            catch (Exception e)
            {
                return false;
            }

        }
        /// <summary>
        /// 获取缓存文件下的AccessToken
        /// </summary>
        /// <returns></returns>
        public static string GetCacheLoginAccessToken()
        {
            try
            {
                // Reads a flat JSON object of strings from the temporary folder, in the file named
                // by PaymentConfig.QHLy_CacheFileName. A missing file, a missing or empty
                // accessToken, unreadable JSON, or a file holding null all give an empty string,
                // never null.
                string path = Path.Combine(Path.GetTempPath(), PaymentConfig.QHLy_CacheFileName); //读数据
                if (File.Exists(path))
                {
                    Dictionary<string, string> dict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)); //从文件中取出Json字符串并将其转换为对象
                    if (!string.IsNullOrEmpty(dict["accessToken"]))
                        return dict["accessToken"];
                }
                return "";
            }
            catch (Exception e)
            {
                return "";
            }

        }
        /// <summary>
        /// 网络获取价格之后需要调用本方法重新排序
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static TorlaVexProductResponse SortOnlinePrice(TorlaVexProductResponse result)
        {
            //AB的内容存在的情况下配置价格
            if (EasyPayHelper.AbPriceDic != null)
            {
                // Runs only when an A/B price dictionary exists. In that case result and
                // result.data must not be null, because nothing here checks them.
                // ConfigOnLineValue returns 0 for an entry that is missing, closed or unreadable,
                // so 0 means keep the server price, and a configured price of 0 can never be
                // applied.
                foreach (TorlaVexProductInfo product in result.data)
                {
                    //永久            
                    if (product.buyCount == (int)TorlaVexPayKind.PermanentType)
                    {
                        // ConfigOnLineValue is called twice, once for the test and once for the
                        // assignment, and each call re-serialises the entry.
                        if (ConfigOnLineValue("permanent") != 0)
                        {
                            product.price = ConfigOnLineValue("permanent");
                        }
                        // continue skips the remaining kind checks once a kind has matched,
                        // whether or not the price changed.
                        continue;
                    }
                    //年
                    if (product.buyCount == (int)TorlaVexPayKind.YearType)
                    {
                        if (ConfigOnLineValue("year") != 0)
                        {
                            product.price = ConfigOnLineValue("year");
                        }
                        continue;
                    }
                    //半年
                    if (product.buyCount == (int)TorlaVexPayKind.SixMonthType)
                    {
                        if (ConfigOnLineValue("sixMonth") != 0)
                        {
                            product.price = ConfigOnLineValue("sixMonth");
                        }
                        continue;
                    }
                    //季度
                    if (product.buyCount == (int)TorlaVexPayKind.ThreeMonthType)
                    {
                        if (ConfigOnLineValue("threeMonth") != 0)
                        {
                            product.price = ConfigOnLineValue("threeMonth");
                        }
                        continue;
                    }
                    //月
                    if (product.buyCount == (int)TorlaVexPayKind.MonthType)
                    {
                        // Month products are split by subject text. A subject containing "单次"
                        // takes the "once" entry and any other takes the "month" entry. A null
                        // subject throws here.
                        if (product.subject.Contains("单次"))
                        {
                            if (ConfigOnLineValue("once") != 0)
                            {
                                product.price = ConfigOnLineValue("once");
                            }
                        }
                        else
                        {
                            if (ConfigOnLineValue("month") != 0)
                            {
                                product.price = ConfigOnLineValue("month");
                            }
                        }
                    }
                }
            }
            // Products whose buyCount matches none of the five kinds keep the price the server
            // sent.
            return result;
        }
        /// <summary>
        /// 套装价格写死
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static TorlaVexProductResponse SortLocationPrice(TorlaVexProductResponse result)
        {
            // A null result or null data is returned untouched. For every platform except the one
            // tested next, the list is first sorted by ascending buyCount, and then each product's
            // price is overwritten with a fixed value chosen by platform and kind. That one
            // excluded platform keeps the server's order and prices.
            if (result != null && result.data != null)
            {
                if (PayServicesPlatform.BaoYing != PaymentConfig.ServicesPlatform)
                {
                    //先排序
                    result.data = result.data.OrderBy(d => d.buyCount).ToList();
                    foreach (TorlaVexProductInfo product in result.data)
                    {
                        // On this platform most prices depend on whether a freshly computed time
                        // span is positive. Each kind recomputes and overwrites the shared
                        // PaymentConfig.TimeRemaining, so after the loop it holds the value left
                        // by the last product handled. Example: a positive span sets 49 for
                        // PermanentType, 48 for YearType, 23 for six months and 22 for three
                        // months; a zero or negative span sets 99, 98, 45 and 45.
                        if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal)
                        {
                            try
                            {
                                if (product.buyCount == (int)TorlaVexPayKind.PermanentType)
                                {
                                    PaymentConfig.TimeRemaining = EasyPayHelper.SetLevenoUniConfigTimeSpan(EasyPayHelper.Double12EndTime);
                                    if (PaymentConfig.TimeRemaining > TimeSpan.FromSeconds(0))
                                    {
                                        product.price = 49;
                                    }
                                    else
                                    {
                                        product.price = 99;
                                    }
                                    continue;
                                }
                                if (product.buyCount == (int)TorlaVexPayKind.TwoYearType)
                                {
                                    // TwoYearType uses EasyPayHelper.SetConfigTimeSpan instead of
                                    // the end-time version. With a positive span only the "c" role
                                    // gets 98, and every other role keeps the server price. A zero
                                    // or negative span gives 98 to everyone.
                                    PaymentConfig.TimeRemaining = EasyPayHelper.SetConfigTimeSpan();
                                    if (PaymentConfig.TimeRemaining > TimeSpan.FromSeconds(0))
                                    {
                                        if ("c".Equals(EasyPayHelper.RandomUserRole))
                                        {
                                            product.price = 98;
                                        }
                                    }
                                    else
                                    {
                                        product.price = 98;
                                    }
                                    continue;
                                }
                                if (product.buyCount == (int)TorlaVexPayKind.YearType)
                                {
                                    PaymentConfig.TimeRemaining = EasyPayHelper.SetLevenoUniConfigTimeSpan(EasyPayHelper.Double12EndTime);
                                    if (PaymentConfig.TimeRemaining > TimeSpan.FromSeconds(0))
                                    {
                                        product.price = 48;
                                    }
                                    else
                                    {
                                        product.price = 98;
                                    }
                                    continue;
                                }
                                if (product.buyCount == (int)TorlaVexPayKind.SixMonthType)
                                {
                                    PaymentConfig.TimeRemaining = EasyPayHelper.SetLevenoUniConfigTimeSpan(EasyPayHelper.Double12EndTime);
                                    if (PaymentConfig.TimeRemaining > TimeSpan.FromSeconds(0))
                                    {
                                        product.price = 23;
                                    }
                                    else
                                    {
                                        product.price = 45;
                                    }
                                    continue;
                                }
                                if (product.buyCount == (int)TorlaVexPayKind.ThreeMonthType)
                                {
                                    PaymentConfig.TimeRemaining = EasyPayHelper.SetLevenoUniConfigTimeSpan(EasyPayHelper.Double12EndTime);
                                    if (PaymentConfig.TimeRemaining > TimeSpan.FromSeconds(0))
                                    {
                                        product.price = 22;
                                    }
                                    else
                                    {
                                        product.price = 45;
                                    }
                                    continue;
                                }
                                if (product.buyCount == (int)TorlaVexPayKind.MonthType)
                                {
                                    // Month products ignore the time span: a subject containing
                                    // "单次" gets 9.9, and any other subject gets 29.
                                    if (product.subject.Contains("单次"))
                                    {
                                        product.price = 9.9;
                                    }
                                    else
                                    {
                                        product.price = 29;
                                    }
                                    continue;
                                }

                            }
                            catch (Exception)
                            {
                                // The fallback applies to the product being handled when the
                                // exception occurred. By kind, the prices are: PermanentType 50;
                                // TwoYearType and YearType 48; the six- and three-month kinds 23;
                                // month 9.9 or 29 by subject. The loop then moves on to the next
                                // product.
                                if (product.buyCount == (int)TorlaVexPayKind.PermanentType)
                                {
                                    product.price = 50;
                                }
                                if (product.buyCount == (int)TorlaVexPayKind.TwoYearType)
                                {
                                    product.price = 48;
                                }
                                if (product.buyCount == (int)TorlaVexPayKind.YearType)
                                {
                                    product.price = 48;
                                }
                                if (product.buyCount == (int)TorlaVexPayKind.SixMonthType)
                                {
                                    product.price = 23;
                                }
                                if (product.buyCount == (int)TorlaVexPayKind.ThreeMonthType)
                                {
                                    product.price = 23;
                                }
                                if (product.buyCount == (int)TorlaVexPayKind.MonthType)
                                {
                                    if (product.subject.Contains("单次"))
                                    {
                                        product.price = 9.9;
                                    }
                                    else
                                    {
                                        product.price = 29;
                                    }
                                }
                                continue;
                            }
                        }

                        // These six platforms share one fixed table: PermanentType 99, YearType
                        // 98, SixMonthType 89, ThreeMonthType 45, and month 9.9 for a subject
                        // containing "单次" or 38 otherwise. A null subject on a month product
                        // throws here and is not caught.
                        if (PayServicesPlatform.Lenovo == PaymentConfig.ServicesPlatform
                            || PayServicesPlatform.YS2345 == PaymentConfig.ServicesPlatform
                            || (PayServicesPlatform.Tencent == PaymentConfig.ServicesPlatform)
                            || (PayServicesPlatform.Huawei == PaymentConfig.ServicesPlatform)
                            || (PayServicesPlatform.Put == PaymentConfig.ServicesPlatform)
                           || PayServicesPlatform.Qihu360 == PaymentConfig.ServicesPlatform)
                        {
                            
                            //永久
                            if (product.buyCount == (int)TorlaVexPayKind.PermanentType)
                            {
                                product.price = 99;
                            }
                            //年  华为  腾讯  联想
                            if (product.buyCount == (int)TorlaVexPayKind.YearType)
                            {
                                product.price = 98;
                            }
                            //半年
                            if (product.buyCount == (int)TorlaVexPayKind.SixMonthType)
                            {
                                product.price = 89;
                            }
                            //季度
                            if (product.buyCount == (int)TorlaVexPayKind.ThreeMonthType)
                            {
                                product.price = 45;
                            }

                            //月
                            if (product.buyCount == (int)TorlaVexPayKind.MonthType)
                            {
                                if (product.subject.Contains("单次"))
                                {
                                    product.price = 9.9;
                                }
                                else
                                {
                                    product.price = 38;
                                }
                            }
                        }
                        else
                        {
                            //永久
                            if (product.buyCount == (int)TorlaVexPayKind.PermanentType)
                            {
                                // Every other platform uses this table: PermanentType 106,
                                // YearType 105, SixMonthType 89, and month 9.9 or 38 by subject.
                                // ThreeMonthType and every other kind keep the server price.
                                product.price = 106;
                            }
                            //年
                            if (product.buyCount == (int)TorlaVexPayKind.YearType)
                            {
                                product.price = 105;
                            }
                            if (product.buyCount == (int)TorlaVexPayKind.SixMonthType)
                            {
                                product.price = 89;
                            }
                            //月
                            if (product.buyCount == (int)TorlaVexPayKind.MonthType)
                            {
                                if (product.subject.Contains("单次"))
                                {
                                    product.price = 9.9;
                                }
                                else
                                {
                                    product.price = 38;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 获取新会员价格
        /// </summary>
        /// <param name="PermanentItem"></param>
        /// <returns></returns>
        public static double GetRetainPermanentItem(TorlaVexVipProductItemViewModel PermanentItem)
        {
            // When A/B prices exist they alone decide the result: the permanent entry's
            // value_discounts, or its value when that key is absent, or 0 when the entry is
            // missing or closed. Otherwise the item's own price is used, less 10: a price of 99
            // gives 89. The full price is kept only on the platform tested here while
            // PaymentConfig.TimeRemaining is positive. That value is whatever its last writer
            // left, such as SortLocationPrice. A null item gives 0, and a null ThisProduct throws
            // inside the try and also gives 0.
            try
            {
                //AB的内容存在的情况下配置价格
                if (EasyPayHelper.AbPriceDic != null)
                {
                    return ConfigOnLineValue("permanent", true);
                }

                else if (PermanentItem != null)
                {
                    if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal && PaymentConfig.TimeRemaining > TimeSpan.FromSeconds(0))
                    {
                        return PermanentItem.ThisProduct.price;
                    }
                    else
                    {
                        return PermanentItem.ThisProduct.price - 10;
                    }
                }
                else
                {
                    return 0;
                }

            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// 获取AB配置的内容值
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public static double ConfigOnLineValue(string keyword, bool isDicCounts = false)
        {
            try
            {
                // Round-trips the stored entry through JSON so that any object shape becomes a
                // string-keyed dictionary. The values must be JSON strings:
                // {"isOpen":"1","value":"68"} gives 68. A numeric "value": 68 arrives as a long,
                // fails the string cast and gives 0. A null AbPriceDic, a closed entry, or text
                // that does not parse as a number also give 0.
                if (EasyPayHelper.AbPriceDic.ContainsKey(keyword))
                {
                    EasyPayHelper.AbPriceDic.TryGetValue(keyword, out object abConfig);
                    Dictionary<string, object> dict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(Newtonsoft.Json.JsonConvert.SerializeObject(abConfig)); //从文件中取出Json字符串并将其转换为对象
                    if (isCanConfigPrice(dict))
                    {
                        // With isDicCounts true and value_discounts present, the discounted value
                        // is returned instead. Example:
                        // {"isOpen":"1","value":"68","value_discounts":"58"} gives 58 with
                        // isDicCounts and 68 without it.
                        if (isDicCounts && dict.ContainsKey("value_discounts"))
                        {
                            return double.Parse((string)dict["value_discounts"]);
                        }
                        return double.Parse((string)dict["value"]);
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// 配置在线的价格
        /// </summary>
        /// <param name="itemViewModel"></param>
        public static void OnlineConfigPrice(TorlaVexVipProductItemViewModel itemViewModel)
        {
            //AB的内容存在的情况下配置价格
            if (EasyPayHelper.AbPriceDic != null)
            {
                //永久         
                if (itemViewModel.ThisProduct.buyCount == (int)TorlaVexPayKind.PermanentType)
                {
                    // Sets the display text, not the numeric price: the raw value string gets a
                    // "￥" prefix, so "68.00" shows as "￥68.00" without being parsed or checked.
                    // Only the permanent, year and six-month kinds are handled, and a missing or
                    // closed entry leaves Price unchanged. Nothing is caught here, unlike in
                    // ConfigOnLineValue, so a null ThisProduct or a missing value key throws to
                    // the caller.
                    if (EasyPayHelper.AbPriceDic.ContainsKey("permanent"))
                    {
                        EasyPayHelper.AbPriceDic.TryGetValue("permanent", out object config);
                        Dictionary<string, object> configObj = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(Newtonsoft.Json.JsonConvert.SerializeObject(config));
                        if (isCanConfigPrice(configObj))
                        {
                            itemViewModel.Price = "￥" + configObj["value"]?.ToString();
                            // Returning here skips the later kind checks once a price has been
                            // applied.
                            return;
                        }
                    }
                }
                //年
                if (itemViewModel.ThisProduct.buyCount == (int)TorlaVexPayKind.YearType)
                {
                    if (EasyPayHelper.AbPriceDic.ContainsKey("year"))
                    {
                        EasyPayHelper.AbPriceDic.TryGetValue("year", out object config);
                        Dictionary<string, object> configObj = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(Newtonsoft.Json.JsonConvert.SerializeObject(config));
                        if (isCanConfigPrice(configObj))
                        {
                            itemViewModel.Price = "￥" + configObj["value"]?.ToString();
                            return;
                        }
                    }
                }
                //半年
                if (itemViewModel.ThisProduct.buyCount == (int)TorlaVexPayKind.SixMonthType)
                {
                    if (EasyPayHelper.AbPriceDic.ContainsKey("sixMonth"))
                    {
                        EasyPayHelper.AbPriceDic.TryGetValue("sixMonth", out object config);
                        Dictionary<string, object> configObj = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(Newtonsoft.Json.JsonConvert.SerializeObject(config));
                        if (isCanConfigPrice(configObj))
                        {
                            itemViewModel.Price = "￥" + configObj["value"]?.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 是否能正常设置配置的价格
        /// </summary>
        /// <param name="dict"></param>
        /// <returns></returns>
        public static bool isCanConfigPrice(Dictionary<string, object> dict)
        {
            // Uses object.Equals on the stored value, so only the string "1" counts. A JSON number
            // 1 is deserialised as a long and compares false. An isOpen key with a null value
            // throws, and so does a null dict.
            if (dict.ContainsKey("isOpen") && dict["isOpen"].Equals("1"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 排序方式修改为在线价格
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static TorlaVexProductResponse SortRenewWeekPrice(TorlaVexProductResponse result)
        {
            try
            {
                //插入包周会员的内容
                TorlaVexProductInfo renewWeekItem = new TorlaVexProductInfo();
                // Prepends a weekly subscription product priced at 9.9 with buyCount 1. Its
                // subscription terms come from EasyPayHelper.OnceRenow when that is set. Otherwise
                // a local default renews every 7 days at the item's price.
                renewWeekItem.price = 9.9;
                renewWeekItem.purchasingType = "subscribe";
                renewWeekItem.recommended = "0";
                renewWeekItem.subject = "[录屏君]包周会员";
                renewWeekItem.isRenew = true;
                renewWeekItem.buyCount = 1;
                //网络配置在线的先设置
                if (EasyPayHelper.OnceRenow != null)
                {
                    renewWeekItem.productInfoRenew = EasyPayHelper.OnceRenow;
                }
                else
                {
                    ProductInfoRenew info = new ProductInfoRenew();
                    // singleAmount is filled first because the description text below quotes it.
                    info.singleAmount = renewWeekItem.price.ToString();
                    info.periodType = "DAY";
                    info.period = "7";
                    info.subMerchantName = "示例商户";
                    info.subMerchantServiceName = "录屏君·包周会员";
                    string subMerchantServiceDescription = "商户将每隔7天，自动从你的支付宝账号扣款" + info.singleAmount + "元进行续费,可随时取消，取消后不再自动续费";
                    info.subMerchantServiceDescription = subMerchantServiceDescription;
                    renewWeekItem.productInfoRenew = info;
                }
                // Index 0 puts the weekly item ahead of whatever order the list already has.
                // Calling this twice on the same response inserts two weekly items. A null result
                // or null data ends in the catch, which swallows the error and returns result
                // unchanged.
                result.data.Insert(0, renewWeekItem);
            }
            catch (Exception e)
            {

            }
            return result;
        }

        #endregion

    }
}
