/*
 * Assigns the user to A/B test groups and stores each choice so it stays the same across runs.
 * DownloadFile fetches the JSON config into the AppData ABTest folder, and downLoadOver then
 * passes each test's section through analyticalData. analyticalData calls roleAssignments, which
 * reuses a stored group letter from the ABTestRoleFile folder or draws a new one with
 * configeRoluTraffic. The chosen letters are pushed into static EasyPayHelper properties, and on
 * some platforms an ABActiveModel is built and handed to SureDelegate. The static GetUserRole and
 * HeaderDic read the stored letters back, creating the files when they are missing.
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
using System.Linq;
using System.Net;
using System.Text;

namespace ScreenRecorderPlus.Client.Classes.ABTest
{
    public class ABTest
    {
        /// <summary>
        /// Remote config fetched by ABRouleConfig; its top-level keys (abUserRole, abRecordTrip,
        /// abOnceLimit, abOnceTest, qhReturn, abLenovoLimit) each hold one test's settings.
        /// </summary>
        public static string url = "http://config.example/ScreenRecorderPlus-ABTest.json";
        /// <summary>
        /// Computed once when the type is first used; CreatUserRoleFilePath also creates the ABTest
        /// folder under the AppData root at that moment.
        /// </summary>
        public static string locationPath = PathUtils.CreatUserRoleFilePath("ScreenRecorderPlus-ABTest.json", "ABTest");

        /// <summary>
        /// These file names live in userRoleFoderName and hold the group letter picked for each
        /// test; analyticalData and roleAssignments tie each config keyword to one of them.
        /// </summary>
        public static string userRoleFileName = "ABTestUserRole.txt";

        public static string userLenovoLimitFileName = "ABLenovoLimit.txt";

        public static string userShowTripFileName = "ABTestShowTrip.txt";

        public static string userOnceLimitFileName = "ABTestOnceLimit.txt";

        public static string userOnceTestFileName = "AbOnceTest.txt";

        public static string userQHReturnFileName = "QHReturn.txt";

        public static string userRoleFoderName = "ABTestRoleFile";


        /// <summary>
        /// SureDelegate is only invoked when the built ABActiveModel reports ActiveOpen.
        /// </summary>
        public delegate void ActiveDelegate(ABActiveModel activeModel);
        /// <summary>
        /// 激活按键的回调
        /// </summary>
        public ActiveDelegate SureDelegate { get; set; }
        /// <summary>
        /// Each instance has its own generator, used only by configeRoluTraffic; GetUserRole and
        /// HeaderDic create fresh instances on every call.
        /// </summary>
        System.Random random = new System.Random();

        /// <summary>
        /// HeaderDic appends ".txt" to each name to find its stored file; SanSunMy builds report
        /// two tests and every other platform five.
        /// </summary>
        public string[] TestNameArray
        {
            get
            {
                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.SanSunMy)
                {
                    return new string[] { "ABTestUserRole", "abLenovoLimit" };
                }
                else
                {
                    return new string[] { "ABTestUserRole", "ABTestShowTrip", "ABTestOnceLimit", "AbOnceTest", "QHReturn" };
                }
            }
        }

        /// <summary>
        /// Entry point: downloads the config to the fixed url and locationPath, then applies it
        /// through downLoadOver or the fallback in the catch.
        /// </summary>
        public void ABRouleConfig()
        {
            DownloadFile(url, locationPath);
        }
        public void DownloadFile(string url, string locationPath)
        {
            try
            {
                // The response is written to a temporary file that replaces locationPath once
                // the whole body has been copied, and downLoadOver runs only then. The response
                // and both streams are released when the read fails, so the fallback below reads
                // the last saved file.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                using HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                long totalBytes = response.ContentLength;
                using Stream st = response.GetResponseStream();
                using Stream so = new FileStream(locationPath + ".tmp", FileMode.Create);
                long totalDownloadedByte = 0;
                byte[] by = new byte[2048];
                // Copies the body in 2048-byte chunks until Read returns 0.
                int osize = st.Read(by, 0, by.Length);
                while (osize > 0)
                {
                    totalDownloadedByte = osize + totalDownloadedByte;
                    so.Write(by, 0, osize);
                    osize = st.Read(by, 0, by.Length);
                }
                // Both streams are closed before the move, because the temp file cannot be moved
                // while the FileStream still holds it open.
                so.Close();
                st.Close();
                File.Move(locationPath + ".tmp", locationPath, true);
                // downLoadOver reads the static locationPath field, not this method's parameter;
                // ABRouleConfig passes that same field in.
                downLoadOver();
            }
            catch (Exception ex)
            {
                try
                {
                    // The fallback only recomputes the user role and forces AbRecordTrip to "a";
                    // AbOnceLimit, AbOnceTest, AbQHTest and ABLenovoLimit keep whatever values
                    // they already had.
                    string newContent = File.ReadAllText(locationPath);
                    var abUserRole = analyticalData(newContent, userRoleFileName, "abUserRole");
                    EasyPayHelper.UsetRole = abUserRole;
                    EasyPayHelper.AbRecordTrip = "a";
                    // For the abUserRole keyword, analyticalData returns "b" on every path, so
                    // this branch runs whenever the file read above succeeds.
                    if (EasyPayHelper.UsetRole.Equals("b"))
                    {
                        if (PaymentConfig.ServicesPlatform == PayServicesPlatform.Qhopper || PaymentConfig.ServicesPlatform == PayServicesPlatform.Slowmac || PaymentConfig.ServicesPlatform == PayServicesPlatform.MagnusOpus
                            || PaymentConfig.ServicesPlatform == PayServicesPlatform.TeamViewer || PaymentConfig.ServicesPlatform == PayServicesPlatform.Novabench
                            || PaymentConfig.ServicesPlatform == PayServicesPlatform.Cacheman || PaymentConfig.ServicesPlatform == PayServicesPlatform.iOSDataRecoveryTool)
                        {
                            try
                            {

                                // A failure while building the model is swallowed and leaves
                                // EasyPayHelper.ActiveModel as it was.
                                ABActiveModel activeModel = ABActiveModel.InitWithData(newContent, "a");
                                EasyPayHelper.ActiveModel = activeModel;
                                if (activeModel.ActiveOpen)
                                {
                                    SureDelegate?.Invoke(activeModel);
                                }

                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                // The error is only written to the console, after the fallback; the caller never
                // sees an exception.
                Console.WriteLine(ex.Message);
            }
        }

        //配置文件下载完成 调用
        public void downLoadOver()
        {
            // If locationPath is missing, the copy shipped in the application folder is read
            // instead; if that also fails, localContent stays empty and each analyticalData call
            // below returns its default.
            string localContent = "";
            if (File.Exists(locationPath))
            {
                localContent = File.ReadAllText(locationPath);
            }
            else
            {
                try
                {
                    localContent = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "ABTest" + "\\" + "ScreenRecorderPlus-ABTest.json", Encoding.UTF8);
                }
                catch (Exception) { }
            }

            // UsetRole comes out as "b" here, and the SanSunMy branch sets "b" again explicitly.
            EasyPayHelper.UsetRole = analyticalData(localContent, userRoleFileName, "abUserRole");
            // SanSunMy evaluates only abLenovoLimit; every other platform evaluates the four trip,
            // limit, test and return flags.
            if (PaymentConfig.ServicesPlatform != PayServicesPlatform.SanSunMy)
            {
                EasyPayHelper.AbRecordTrip = analyticalData(localContent, userShowTripFileName, "abRecordTrip");
                EasyPayHelper.AbOnceLimit = analyticalData(localContent, userOnceLimitFileName, "abOnceLimit");
                EasyPayHelper.AbOnceTest = analyticalData(localContent, userOnceTestFileName, "abOnceTest");
                EasyPayHelper.AbQHTest = analyticalData(localContent, userQHReturnFileName, "qhReturn");
            }
            else
            {
                EasyPayHelper.ABLenovoLimit = analyticalData(localContent, userLenovoLimitFileName, "abLenovoLimit");
                EasyPayHelper.UsetRole = "b";
            }
            // Same platform list as in DownloadFile's fallback; only these platforms build and
            // announce the activation model.
            if (PaymentConfig.ServicesPlatform == PayServicesPlatform.Qhopper || PaymentConfig.ServicesPlatform == PayServicesPlatform.Slowmac || PaymentConfig.ServicesPlatform == PayServicesPlatform.MagnusOpus
                || PaymentConfig.ServicesPlatform == PayServicesPlatform.TeamViewer || PaymentConfig.ServicesPlatform == PayServicesPlatform.Novabench
                || PaymentConfig.ServicesPlatform == PayServicesPlatform.Cacheman || PaymentConfig.ServicesPlatform == PayServicesPlatform.iOSDataRecoveryTool)
            {
                try
                {

                    ABActiveModel activeModel = ABActiveModel.InitWithData(localContent, "a");
                    EasyPayHelper.ActiveModel = activeModel;
                    if (activeModel.ActiveOpen)
                    {
                        SureDelegate?.Invoke(activeModel);
                    }

                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Starts from the keyword's default ("b" for abUserRole, "a" for the other keywords) and
        /// the file name that belongs to that keyword. The config is only used when it contains the
        /// keyword and the caller's fileName matches that file; otherwise the default is returned
        /// unchanged. Example: keyword "abRecordTrip" with fileName QHReturn.txt gives "a" without
        /// reading the config.
        /// </summary>
        public string analyticalData(string textContent, string fileName, string keyWord)
        {
            string ActivityString = "b";
            string pathFileName = userRoleFileName;
            if (keyWord.Equals("abRecordTrip"))
            {
                ActivityString = "a";
                pathFileName = userShowTripFileName;
            }
            if (keyWord.Equals("abOnceLimit"))
            {
                ActivityString = "a";
                pathFileName = userOnceLimitFileName;
            }
            if (keyWord.Equals("abOnceTest"))
            {
                ActivityString = "a";
                pathFileName = userOnceTestFileName;
            }
            if (keyWord.Equals("qhReturn"))
            {

                ActivityString = "a";
                pathFileName = userQHReturnFileName;
            }
            if (keyWord.Equals("abLenovoLimit"))
            {

                ActivityString = "a";
                pathFileName = userLenovoLimitFileName;
            }
            try
            {

                // A result that is not a JSON object, or a null result, throws here, and the catch
                // below supplies the fallback.
                var dict = JsonConvert.DeserializeObject<Dictionary<object, object>>(textContent);
                if (dict.ContainsKey(keyWord) && fileName.Equals(pathFileName))
                {
                    dict.TryGetValue(keyWord, out object ABValues);
                    // The section is serialized again and then deserialized, to turn the untyped
                    // value into an ABTestModel.
                    var model = JsonConvert.DeserializeObject<ABTestModel>(JsonConvert.SerializeObject(ABValues));
                    ActivityString = roleAssignments(model, fileName, keyWord);

                }
            }
            catch (Exception)
            {
                // The defaults on an exception differ from the defaults when the keyword is simply
                // missing: abOnceLimit and abOnceTest get "b" here but "a" at the top of the
                // method.
                ActivityString = "b";
                if (keyWord.Equals("abRecordTrip"))
                {
                    ActivityString = "a";
                }
                if (keyWord.Equals("qhReturn"))
                {

                    ActivityString = "a";
                }
                if (keyWord.Equals("abLenovoLimit"))
                {

                    ActivityString = "a";
                    pathFileName = userLenovoLimitFileName;
                }
            }

            return ActivityString;
        }
        /// <summary>
        /// Produces and saves the group letter for one test. When the test is open, a letter
        /// already stored is reused and otherwise one is drawn; when it is closed, the keyword's
        /// default is used. The later steps then adjust the letter, and the result is always
        /// written back to the role file, so the next call reuses it.
        /// </summary>
        public string roleAssignments(ABTestModel model, string fileName, string keyWord)
        {
            string ActivityString = "b";
            string pathFileName = userRoleFileName;
            if (keyWord.Equals("abRecordTrip"))
            {
                ActivityString = "a";
                pathFileName = userShowTripFileName;
            }
            if (keyWord.Equals("abOnceLimit"))
            {
                ActivityString = "a";
                pathFileName = userOnceLimitFileName;
            }
            if (keyWord.Equals("abOnceTest"))
            {
                ActivityString = "a";
                pathFileName = userOnceTestFileName;
            }
            if (keyWord.Equals("qhReturn"))
            {

                ActivityString = "a";
                pathFileName = userQHReturnFileName;
            }
            if (keyWord.Equals("abLenovoLimit"))
            {

                ActivityString = "a";
                pathFileName = userLenovoLimitFileName;
            }
            // Only an isOpen of exactly "1" counts as open; any other value, null included, falls
            // through to the defaults.
            if (model.isOpen == "1")
            {
                string filePath = PathUtils.CreatUserRoleFilePath(fileName, userRoleFoderName);
                if (File.Exists(filePath))
                {
                    // Reusing the stored letter keeps the user in the same group across runs.
                    ActivityString = File.ReadAllText(filePath);
                }
                else
                {
                    string txtConfig = configeRoluTraffic(model);

                    if (string.IsNullOrEmpty(txtConfig))
                    {
                        ActivityString = "b";
                        if (keyWord.Equals("abRecordTrip"))
                        {
                            ActivityString = "a";
                        }
                        if (keyWord.Equals("abOnceLimit"))
                        {
                            ActivityString = "a";
                        }
                        if (keyWord.Equals("abOnceTest"))
                        {
                            ActivityString = "a";
                        }
                        if (keyWord.Equals("qhReturn"))
                        {

                            ActivityString = "a";
                        }
                        if (keyWord.Equals("abLenovoLimit"))
                        {

                            ActivityString = "a";
                        }
                    }
                    else
                    {
                        ActivityString = txtConfig;
                    }
                }
            }
            else
            {
                ActivityString = "b";
                if (keyWord.Equals("abRecordTrip"))
                {
                    ActivityString = "a";
                }
                if (keyWord.Equals("abOnceLimit"))
                {
                    ActivityString = "a";
                }
                if (keyWord.Equals("abOnceTest"))
                {
                    ActivityString = "a";
                }
                if (keyWord.Equals("qhReturn"))
                {

                    ActivityString = "a";
                }
                if (keyWord.Equals("abLenovoLimit"))
                {

                    ActivityString = "a";
                }
            }
            // The abUserRole test always ends with "b", whatever was drawn or stored.
            if (keyWord.Equals("abUserRole"))
            {
                ActivityString = "b";
            }

            // A letter longer than one character, such as a stored file holding "ab", is replaced
            // by a new draw, or by the default if the draw comes back empty.
            if (!string.IsNullOrEmpty(ActivityString) && ActivityString.Length > 1)
            {
                string txtConfig = configeRoluTraffic(model);
                if (string.IsNullOrEmpty(txtConfig))
                {
                    ActivityString = "b";
                    if (keyWord.Equals("abRecordTrip"))
                    {
                        ActivityString = "a";
                    }
                    if (keyWord.Equals("abOnceLimit"))
                    {
                        ActivityString = "a";
                    }
                    if (keyWord.Equals("abOnceTest"))
                    {
                        ActivityString = "a";
                    }
                    if (keyWord.Equals("qhReturn"))
                    {

                        ActivityString = "a";
                    }
                    if (keyWord.Equals("abLenovoLimit"))
                    {

                        ActivityString = "a";
                    }
                }
                else
                {
                    ActivityString = txtConfig;
                }
            }
            // SanSunMy builds always put abOnceTest and qhReturn in group "a".
            if (PaymentConfig.ServicesPlatform == PayServicesPlatform.SanSunMy)
            {
                if (keyWord.Equals("abOnceTest")) ActivityString = "a";
                if (keyWord.Equals("qhReturn")) ActivityString = "a";
            }

            // The file is rewritten even when the letter came from it, and even for closed tests,
            // so the stored value always matches what this method returns.
            PathUtils.TxtFileOverwrite(PathUtils.CreatUserRoleFilePath(fileName, userRoleFoderName), ActivityString);

            return ActivityString;
        }

        /// <summary>
        /// Weighted random pick over model.ab_config. Each entry contributes only its first
        /// key/value pair: the key is the group name and the value is its share. Any exception,
        /// such as an entry with no pairs, falls back to "b".
        /// </summary>
        public string configeRoluTraffic(ABTestModel model)
        {


            string testResult = "b";
            try
            {
                if (model.ab_config != null && model.ab_config.Count > 0)
                {
                    int allPer = 0;
                    foreach (Dictionary<string, string> dic in model.ab_config)
                    {
                        // Shares become whole percentage points: "0.333" gives 33.3, which rounds
                        // to 33; a value that does not parse counts as 0.
                        float perCount = PathUtils.StrToFloat(dic.First().Value) * 100;
                        allPer += (int)Math.Round(perCount, 0);
                    }
                    // The upper bound is exclusive, so the draw lies in [0, allPer). A total of 0
                    // yields 0, no entry then exceeds it, and "b" is returned; a negative total
                    // throws and is caught.
                    int currentCount = random.Next(0, allPer);
                    int tempCount = 0;
                    foreach (Dictionary<string, string> dic in model.ab_config)
                    {
                        float perCount = PathUtils.StrToFloat(dic.First().Value) * 100;
                        tempCount += (int)Math.Round(perCount, 0);
                        // The first entry whose running total exceeds the draw wins. Example:
                        // [{"a":"0.3"},{"b":"0.7"}] gives totals 30 and 100, so a draw of 45 skips
                        // "a" (30 is not above 45) and returns "b".
                        if (tempCount > currentCount)
                        {
                            testResult = dic.First().Key;
                            return testResult;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return testResult;
        }

        /// <summary>
        /// Returns the stored letter; when the file is missing or empty, it runs the bundled config
        /// through analyticalData. Any failure, including a missing bundled file, returns "b".
        /// </summary>
        public string NoRoleAssigned(string filePath, string fileName)
        {
            string result = "";
            try
            {

                if (File.Exists(filePath))
                {
                    result = File.ReadAllText(filePath);
                }
                if (string.IsNullOrEmpty(result))
                {
                    string newContent = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "ABTest" + "\\" + "ScreenRecorderPlus-ABTest.json", Encoding.UTF8);

                    // The keyword is always abUserRole, so a fileName other than
                    // ABTestUserRole.txt does not match and returns "b" without writing anything.
                    // For the role file, roleAssignments writes "b" to disk.
                    result = analyticalData(newContent, fileName, "abUserRole");

                }
            }
            catch (Exception)
            {
                result = "b";
            }
            return result;
        }
        /// <summary>
        /// Any exception, from building the path or from NoRoleAssigned, yields "b".
        /// </summary>
        public static string GetUserRole(string fileName)
        {
            try
            {
                var abInstans = new ABTest();
                string filePath = PathUtils.CreatUserRoleFilePath(fileName, userRoleFoderName);
                string result = abInstans.NoRoleAssigned(filePath, fileName);
                return result;
            }
            catch (Exception)
            {
                return "b";
            }
        }
        public static string GetLocationABRole(string fileName)
        {
            return GetUserRole(fileName);
        }

        /// <summary>
        /// Maps each name in TestNameArray to its stored letter, for example {"ABTestUserRole":
        /// "b", ...}.
        /// </summary>
        public static Dictionary<string, string> HeaderDic()
        {
            var abInstans = new ABTest();
            Dictionary<string, string> abValueDic = new Dictionary<string, string>();
            foreach (string abName in abInstans.TestNameArray)
            {
                string fileName = abName + ".txt";
                if (string.IsNullOrEmpty(GetLocationABRole(fileName)))
                {
                    break;
                }
                if (abName.Equals("abTest"))
                {
                    fileName = userRoleFileName;
                }
                // GetLocationABRole runs a second time here; if the first call created the role
                // file, this one reads it back.
                abValueDic.Add(abName, GetLocationABRole(fileName));
            }
            return abValueDic;
        }

        public static void HandelActiveDate(string textStr)
        {
        }
    }
}
