using Newtonsoft.Json;
using ScreenRecorderPlus.EasyPay;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace ScreenRecorderPlus.Client.Classes.ABTest.Price
{
    /// <summary>
    /// Downloads the online price overrides into EasyPayHelper.AbPriceDic: one entry a product
    /// ("permanent", "year", "sixMonth"), each {"isOpen":"1","value":"…","value_discounts":"…"}.
    /// A failed download uses the last saved copy; without one, AbPriceDic stays as it was and
    /// the local prices apply.
    /// </summary>
    public class ABPrice
    {
        public static string url = "http://config.example/ScreenRecorderPlus-Price.json";
        public static string locationPath = PathUtils.CreatUserRoleFilePath("ScreenRecorderPlus-Price.json", "ABPrice");

        public void ABPriceConfig()
        {
            try
            {
                using (var client = new WebClient())
                {
                    File.WriteAllText(locationPath, client.DownloadString(url));
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (File.Exists(locationPath))
                {
                    EasyPayHelper.AbPriceDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(locationPath));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
