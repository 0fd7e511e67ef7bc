using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;

namespace ScreenRecorderPlus.EasyPay.Configs
{
    /// <summary>An A/B limited-time promotion, read from the A/B test config.</summary>
    public class ABActiveModel
    {
        public bool ActiveOpen { get; set; }
        public bool IsAgain { get; set; }
        public double DisCount { get; set; }
        /// <summary>"y-M-d-h-m-s"</summary>
        public string StartTime { get; set; }
        /// <summary>"y-M-d-h-m-s"</summary>
        public string Endtime { get; set; }

        /// <summary>
        /// Reads the promotion of the given group from the config text:
        /// {"abActive": {"a": {"activeOpen": "1", "isAgain": "0", "disCount": 0.8, "startTime": "...", "endTime": "..."}}}.
        /// </summary>
        public static ABActiveModel InitWithData(string content, string group)
        {
            var active = JObject.Parse(content)["abActive"]?[group];
            if (active == null)
            {
                return new ABActiveModel();
            }
            return new ABActiveModel
            {
                ActiveOpen = (string)active["activeOpen"] == "1",
                IsAgain = (string)active["isAgain"] == "1",
                DisCount = (double?)active["disCount"] ?? 0,
                StartTime = (string)active["startTime"],
                Endtime = (string)active["endTime"]
            };
        }
    }

    /// <summary>Which save-limit toast the client shows.</summary>
    public enum LimitToastType
    {
        LimitDefault,
        LimitStart,
        limitHaseFile
    }

    /// <summary>Product kinds by buyCount (months; 13 = permanent) and the Microsoft Store products.</summary>
    public enum TorlaVexPayKind
    {
        MonthType = 1,
        ThreeMonthType = 3,
        SixMonthType = 6,
        YearType = 12,
        PermanentType = 13,
        TwoYearType = 24,
        WPAtModelSaleMonth = MonthType,
        WPAtModelSaleQuarter = ThreeMonthType,
        WPModelAtYear = YearType,
        WPModel = PermanentType
    }

    public enum MicroSoftStoreProductKind
    {
        OneMonth = TorlaVexPayKind.WPAtModelSaleMonth,
        ThreeMonths = TorlaVexPayKind.WPAtModelSaleQuarter,
        AnumYear = TorlaVexPayKind.WPModelAtYear,
        Permanent = TorlaVexPayKind.WPModel
    }

    /// <summary>The local order book: orders created on this machine and not yet reconciled.</summary>
    public class LocalStorageOrderModel
    {
        public DateTime UpLoadTime { get; set; }
        public List<OrderInfo> OrderInfo { get; set; }
    }

    public class OrderInfo
    {
        public DateTime CreationTime { get; set; }
        public string OrderNo { get; set; }
    }

    /// <summary>An order of the user's order history on the pay server.</summary>
    public class OrderModel
    {
        public string orderNo { get; set; }
        public string outTradeNo { get; set; }
        /// <summary>"1" = paid.</summary>
        public string state { get; set; }
        public int vipLength { get; set; }
        public float orderAmount { get; set; }
        public string datasource { get; set; }
    }

    public class UserOrdersModel
    {
        public bool succ { get; set; }
        public List<OrderModel> data { get; set; }
    }

    /// <summary>A signed request of the Lantanex (TorlaVex) pay server.</summary>
    public class LantanexJsonModel : LantanexRequestBaseModel
    {
        public static LantanexJsonModel GetUserTokenLoginModel(string accessToken)
        {
            return new LantanexJsonModel { accessToken = accessToken };
        }
    }

    /// <summary>Keeps one settings object of each type as a JSON file in the program's Config folder.</summary>
    public static class JsonConfig
    {
        private static string PathOf<T>() => Path.Combine(EasyPayHelper.CreateFileDirectoryIfNeed("Config"), typeof(T).Name + ".json");

        /// <summary>Reads the stored object into config; a type never saved keeps the given object.</summary>
        public static (bool success, string errorMsg) LoadConfig<T>(ref T config)
        {
            try
            {
                var path = PathOf<T>();
                if (File.Exists(path))
                {
                    config = JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
                }
                return (config != null, config != null ? null : "empty config");
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }

        public static (bool success, string errorMsg) SaveConfig<T>(T config, string fileName = null, bool indented = false)
        {
            try
            {
                var path = string.IsNullOrEmpty(fileName) ? PathOf<T>() : fileName;
                File.WriteAllText(path, JsonConvert.SerializeObject(config, indented ? Formatting.Indented : Formatting.None));
                return (true, null);
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }
    }
}
