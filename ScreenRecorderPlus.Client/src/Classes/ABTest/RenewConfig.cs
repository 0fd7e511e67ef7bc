/*
 * Fetches a renewal config JSON over HTTP into a per-user file and turns it into the renewal offer
 * kept in EasyPayHelper.OnceRenow. ABRouleConfig passes the static url and locationPath to
 * DownloadFile, which copies the response body to disk and then calls downLoadOver; that reads the
 * file back and hands its text to analyRenewData. The static locationPath is the state these steps
 * share, so the parse sees the file just written only when DownloadFile is given that same path.
 */
using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json;
using ScreenRecorderPlus.Client.Classes.NetPowHelp;
using ScreenRecorderPlus.Core.Utils;
using ScreenRecorderPlus.EasyPay;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace ScreenRecorderPlus.Client.Classes.ABTest
{
    public class RenewConfig
    {
        public static string url = "http://config.example/ScreenRecorderPlus-Renew.json";
        public static string locationPath = PathUtils.CreatUserRoleFilePath("ScreenRecorderPlus-Renew.json", "Renew");
        public void ABRouleConfig()
        {
            DownloadFile(url, locationPath);
        }
        public void DownloadFile(string url, string locationPath)
        {
            // A failed download is ignored and downLoadOver is not called, so OnceRenow keeps its
            // previous value.
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                using HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                long totalBytes = response.ContentLength;
                using Stream st = response.GetResponseStream();
                using Stream so = new FileStream(locationPath, FileMode.Create);
                long totalDownloadedByte = 0;
                byte[] by = new byte[2048];
                // Copies in 2048-byte chunks until Read returns 0, which marks the end of the
                // response stream.
                int osize = st.Read(by, 0, by.Length);
                while (osize > 0)
                {
                    totalDownloadedByte = osize + totalDownloadedByte;
                    so.Write(by, 0, osize);
                    osize = st.Read(by, 0, by.Length);
                }
                so.Close();
                st.Close();
                // downLoadOver reads the static locationPath rather than this parameter.
                downLoadOver();
            }
            catch (Exception)
            {
            }
        }

        //配置文件下载完成 调用
        public void downLoadOver()
        {
            string localContent = "";
            if (File.Exists(locationPath))
            {
                localContent = File.ReadAllText(locationPath);
            }
            // A missing or empty file leaves OnceRenow unchanged; unreadable JSON sets it to null.
            if (!string.IsNullOrEmpty(localContent))
            {
                EasyPayHelper.OnceRenow = analyRenewData(localContent);
            }
        }

        /// <summary>
        /// Returns the first "once" entry whose isOpen is "1", and only when renewType itself has
        /// isOpen "1". Missing keys, a null renew_config or any parse error give null. Writing
        /// "1".Equals(...) keeps a null isOpen from throwing.
        /// </summary>
        public ProductInfoRenew analyRenewData(string textContent)
        {
            try
            {
                // A body of just null deserializes to a null dictionary, so ContainsKey throws and
                // the catch returns null.
                var dict = JsonConvert.DeserializeObject<Dictionary<object, object>>(textContent);
                if (dict.ContainsKey("renewType"))
                {
                    dict.TryGetValue("renewType", out object ABValues);
                    // Round-tripping through JSON turns the untyped renewType value into a
                    // RenewConfigModel.
                    var model = JsonConvert.DeserializeObject<RenewConfigModel>(JsonConvert.SerializeObject(ABValues));
                    if ("1".Equals(model.isOpen))
                    {
                        // Entries are checked in array order, so with
                        // [{"once":{"isOpen":"0"}},{"once":{"isOpen":"1"}}] the second entry is
                        // returned; entries without a "once" key are skipped.
                        foreach (var itemConfig in model.renew_config)
                        {
                            if (itemConfig.ContainsKey("once"))
                            {
                                itemConfig.TryGetValue("once", out object onceValue);
                                var once = JsonConvert.DeserializeObject<ProductInfoRenew>(JsonConvert.SerializeObject(onceValue));
                                if ("1".Equals(once.isOpen))
                                {
                                    return once;
                                }
                            }
                        }
                    }
                }
                return null;

            }
            catch (Exception)
            {

                return null;
            }
        }
    }
}
