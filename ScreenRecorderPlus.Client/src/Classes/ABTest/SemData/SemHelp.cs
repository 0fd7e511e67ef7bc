using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ScreenRecorderPlus.Client.Classes.NetPowHelp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace ScreenRecorderPlus.Client.Classes.ABTest.SemData
{
    /// <summary>
    /// The SEM conversion accounts: ScreenRecorderPlus-SEM.json holds "BDConfig" (landing-page key
    /// to Baidu token) and "QH360Config" (landing-page key to {sign, secret}); SemDic is the
    /// installer's download record. NetPowAnalysisHelp.SetTokenOrSign picks the account whose key
    /// the recorded landing page contains.
    /// </summary>
    public static class SemHelp
    {
        public static string url = "http://config.example/ScreenRecorderPlus-SEM.json";
        public static string locationPath = PathUtils.CreatUserRoleFilePath("ScreenRecorderPlus-SEM.json", "SemData");

        public static Dictionary<string, object> config_dic { get; set; }
        public static Dictionary<string, object> SemDic { get; set; }
        public static string config_token { get; set; }
        public static string config_sign { get; set; }
        public static string config_secret { get; set; }

        /// <summary>
        /// Downloads the account file, then loads it.
        /// </summary>
        public static void CompletDownConfigFile()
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
            GetLocationAccountData();
        }

        /// <summary>
        /// Loads the saved account file and the download record, and sets the token, sign and
        /// secret for the recorded landing page.
        /// </summary>
        public static void GetLocationAccountData()
        {
            try
            {
                if (File.Exists(locationPath))
                {
                    config_dic = ToDictionary(JObject.Parse(File.ReadAllText(locationPath)));
                }
                var record = NetPowAnalysisHelp.GetDownFileData();
                if (record != null)
                {
                    SemDic = ToDictionary(JObject.FromObject(record));
                }
            }
            catch (Exception)
            {
            }
            NetPowAnalysisHelp.SetTokenOrSign();
        }

        private static Dictionary<string, object> ToDictionary(JObject obj)
        {
            return obj.Properties().Where(p => p.Value.Type != JTokenType.Null).ToDictionary(p => p.Name,
                p => p.Value is JObject child ? ToDictionary(child) : (object)p.Value.ToString());
        }
    }
}
