/*
 * Keeps one flag on disk recording whether the discount has been received, in
 * AppName\Coupons\Coupons.txt under the roaming application data folder. SaveReciveTicket writes
 * "1", and IsReceiveDisCounts is true only when the file holds exactly that text. Both methods
 * swallow exceptions, so a missing or unreadable file reads as false and a failed save is silent.
 * The path helpers create the directory as a side effect.
 */
using ScreenRecorderPlus.EasyPay.Configs;
using System;
using System.IO;
using System.Text;

namespace ScreenRecorderPlus.EasyPay.Classes.Coupons
{
    public class CouponsConfig
    {
        public static string AppName
        {
            get
            {
                // The LenovoIntermodal platform gets its own folder name, so its flag is stored
                // apart from the other builds.
                if (PaymentConfig.ServicesPlatform == TorlaVex.PayServicesPlatform.LenovoIntermodal)
                    return "ScreenRecorderLeClient";
                else
                    return "ScreenRecorderPlus";
            }

        }
        public static string GetRootFolder()
        {
            var path = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\" + AppName;
            return path;
        }

        private static CouponsConfig Instance { get; set; }

        public const string ConfigFodeName = "Coupons";
        public const string ConfigFileName = "Coupons.txt";


        public static bool IsReceiveDisCounts()
        {
            try
            {
                var configFilePath = CouponsConfig.CreatUserRoleFilePath(CouponsConfig.ConfigFileName, CouponsConfig.ConfigFodeName);

                var result = File.ReadAllText(configFilePath);
                // The content is not trimmed, so text such as "1" followed by a line break reads
                // as false.
                if (!string.IsNullOrEmpty(result) && result.Equals("1"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }


        public static void SaveReciveTicket()
        {
            try
            {
                var configFilePath = CouponsConfig.CreatUserRoleFilePath(CouponsConfig.ConfigFileName, CouponsConfig.ConfigFodeName);

                 TxtFileOverwrite(configFilePath, "1");
            }
            catch (Exception)
            {

            }
        }


        public static string CreatUserRoleFilePath(string fileName, string directoryName)
        {
            // The directory is created even when fileName is empty, in which case the method
            // returns an empty string.
            var directory = CouponsConfig.CreateFileDirectoryIfNeed(directoryName);
            if (string.IsNullOrEmpty(fileName))
            {
                return "";
            }

            return Path.Combine(directory, fileName);
        }

        public static string CreateFileDirectoryIfNeed(string directoryName)
        {
            var root = CouponsConfig.GetRootFolder();
            if (!String.IsNullOrEmpty(directoryName))
            {
                root = Path.Combine(root, directoryName);
            }

            if (!Directory.Exists(root))
            {
                Directory.CreateDirectory(root);
            }

            return root;
        }

        public static void TxtFileOverwrite(string filePath, string txtConteng)
        {
            // FileMode.Create truncates an existing file, so each save replaces the previous
            // content.
            FileStream fileStream = new FileStream(filePath, FileMode.Create);
            byte[] bytes = Encoding.Default.GetBytes(txtConteng);
            fileStream.Write(bytes, 0, bytes.Length);
            fileStream.Flush();
            fileStream.Close();
        }
    }
}
