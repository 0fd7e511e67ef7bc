/*
 * Fetches a remote JSON A/B test configuration and maps a caller's number to a group name.
 * GetTimeLimitedGroup calls Initialize on each use, which downloads the file to a temp folder,
 * overwrites the saved copy and deserializes it; any failure yields an empty string instead of an
 * exception.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace BradaRio
{
    public class ABTestConfig
    {
        public List<ABTest> abTestArray { get; set; }
    }
    public class ABTest
    {
        public bool isOpen { get; set; }
        public string abTestName { get; set; }
        public Dictionary<string, TestOption> abVersionArray { get; set; }
    }

    public class TestOption
    {
        public int minValue { get; set; }

        public int maxValue { get; set; }
    }

    public static class ABTestHelper
    {
        private static string configFileUrl = "http://config.abtest.example/windows_screenreocrder_ab_testing_config.json";
        private static string savePath = Path.Combine(Path.GetTempPath(), "ScreenRecorderABTest", "config.json");
        private static ABTestConfig Initialize()
        {
            ABTestConfig abTestConfig = new ABTestConfig();
            try
            {
                // The target folder must exist before the download can write into it.
                if (!Directory.Exists(Directory.GetParent(savePath).FullName))
                {
                    Directory.CreateDirectory(Directory.GetParent(savePath).FullName);
                }
                using (var client = new WebClient())
                {
                    client.DownloadFile(configFileUrl, savePath);
                }

                abTestConfig = JsonConvert.DeserializeObject<ABTestConfig>(File.ReadAllText(savePath));
            }
            catch (Exception)
            {
            }
            // After any failure this is the empty config, whose abTestArray is null.
            return abTestConfig;
        }


        /// <summary>
        /// 返回组合名称
        /// </summary>
        /// <returns></returns>
        public static string GetTimeLimitedGroup(int random)
        {
            ABTest abTest = new ABTest();
            // A null abTestArray makes Where throw; the catch leaves abTest as a new ABTest with
            // isOpen false, so the method returns an empty string.
            try
            {
                abTest = Initialize().abTestArray.Where(ab => ab.abTestName == "TimeLimitedTest").FirstOrDefault();

            }
            catch (Exception)
            {
            }
            if (abTest != null && abTest.isOpen)
            {
                foreach (var item in abTest.abVersionArray)
                {
                    // The first entry in dictionary order whose inclusive range holds random wins;
                    // with A 0–49 and B 50–99, random 50 gives "B".
                    if (item.Value.minValue <= random && random <= item.Value.maxValue)
                    {
                        return item.Key;
                    }
                }
            }
            return "";
        }

    }
}
