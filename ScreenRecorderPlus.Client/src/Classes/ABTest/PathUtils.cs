/*
 * Builds paths under the roaming AppData ScreenRecorderPlus folder and creates folders as needed;
 * it also writes small text files and parses numbers for the A/B test code. It manages copies of
 * deleted videos in dated temp folders, and deletes temp or channel-change recordings listed by
 * the media library view model. It reads the first positive function use count from the payment
 * user and checks whether the config file is old enough for deleted-video copies to be purged.
 * Almost every method swallows its exceptions and returns an empty, null or zero value instead.
 */
using ScreenRecorderPlus.Core.Utils;
using ScreenRecorderPlus.EasyPay;
using ScreenRecorderPlus.EasyPay.Configs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace ScreenRecorderPlus.Client.Classes.ABTest
{
    public class PathUtils
    {
        private static readonly string AppName = "ScreenRecorderPlus";
        /// <summary>
        /// Only builds the path; it does not create the folder.
        /// </summary>
        public static string GetRootFolder()
        {
            return $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\\{AppName}";
        }

        /// <summary>
        /// The directory is created before fileName is checked, so an empty fileName still creates
        /// the folder and then returns "".
        /// </summary>
        public static string CreatUserRoleFilePath(string fileName, string directoryName)
        {
            var directory = CreateFileDirectoryIfNeed(directoryName);

            if (string.IsNullOrEmpty(fileName))
            {
                return "";
            }

            return Path.Combine(directory, fileName);
        }
        /// <summary>
        /// A null or empty directoryName yields the root folder itself, which is created if
        /// missing.
        /// </summary>
        public static string CreateFileDirectoryIfNeed(string directoryName)
        {
            string directory = GetRootFolder();
            if (!string.IsNullOrEmpty(directoryName))
            {
                directory = Path.Combine(directory, directoryName);
            }
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            return directory;
        }

        /// <summary>
        /// FileMode.Create truncates an existing file, so shorter content leaves no trailing bytes
        /// from the old text.
        /// </summary>
        public static void TxtFileOverwrite(string filePath, string txtConteng)
        {
            FileStream fs = new FileStream(filePath, FileMode.Create);
            byte[] t_byte = Encoding.Default.GetBytes(txtConteng);
            fs.Write(t_byte, 0, t_byte.Length);
            fs.Flush();
            fs.Close();
        }

        /// <summary>
        /// Null, or text that does not parse, yields 0; TryParse here follows the current culture's
        /// number format. Example: "0.25" gives 0.25.
        /// </summary>
        public static float StrToFloat(object FloatString)
        {
            if (FloatString != null)
            {
                if (float.TryParse(FloatString.ToString(), out float result))
                    return result;
                else
                    return 0;
            }
            else
                return 0;
        }

        /// <summary>
        /// Deletes every file in the media library's current temp list; the first exception stops
        /// the loop silently.
        /// </summary>
        public static void DeletVideoTempAllFile()
        {
            try
            {

                List<FileInfo> fileInfoList = App.Locator.MediaLibraryPageViewModel.GetCurrentTempVideoFiles();

                foreach (var fileInfo in fileInfoList)
                {
                    if (File.Exists(fileInfo.FullName))
                    {
                        File.Delete(fileInfo.FullName);
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Returns null on failure, so callers must check for null before using the list.
        /// </summary>
        public static List<FileInfo> GetTempVideoFile()
        {
            try
            {

                List<FileInfo> fileInfoList = App.Locator.MediaLibraryPageViewModel.GetCurrentTempVideoFiles();
                return fileInfoList;
            }
            catch (Exception)
            {
                return null;
            }
        }



        /// <summary>
        /// Returns the first positive useNumber among the user's functions. Example: "0", "3", "5"
        /// gives 3. It returns 0 when there is no user, no functions or no positive entry.
        /// </summary>
        public static int GetFunctionOnces()
        {
            try
            {

                if (PaymentConfig.NPUser != null)
                {
                    int funcCount = 0;
                    var functions = PaymentConfig.NPUser.functions;
                    if (functions != null)
                    {
                        foreach (var function in functions)
                        {
                            string times = function["useNumber"];
                            // int.Parse throws on text that is not a number; the catch then
                            // returns 0 even if a later entry is positive.
                            if (int.Parse(times) > 0)
                            {
                                funcCount = int.Parse(times);
                                return funcCount;
                            }
                        }
                    }
                    return funcCount;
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
        /// Deletes saved and temp videos whose full path equals the CurrentFilePath of any
        /// ChanneChangeVideo item, together with each item's ".ts" companion file. The ".ts" check
        /// runs inside the per-video loop, so it only happens when at least one listed video
        /// exists.
        /// </summary>
        public static void DeletVipUserChanneChangeFile(List<ScreenRecorderPlus.Core.Record.RecorderChanneTimesModel> ChanneChangeVideo)
        {
            try
            {
                List<FileInfo> fileInfoList = App.Locator.MediaLibraryPageViewModel.GetVideoFiles();
                List<FileInfo> fileInfoListtamp = App.Locator.MediaLibraryPageViewModel.GetCurrentTempVideoFiles();
                if (fileInfoList.Count > 0)
                {
                    foreach (var fileInfo in fileInfoList)
                    {
                        if (File.Exists(fileInfo.FullName))
                        {
                            foreach (var item in ChanneChangeVideo)
                            {
                                if (item.CurrentFilePath.Equals(fileInfo.FullName))
                                {
                                    File.Delete(fileInfo.FullName);

                                }
                                // The companion path is the recording path with ".ts" appended;
                                // after its first deletion, the File.Exists check skips it on the
                                // remaining iterations.
                                string RepairfilePath = item.CurrentFilePath + ".ts";
                                if (File.Exists(RepairfilePath))
                                {
                                    File.Delete(RepairfilePath);
                                }
                            }
                        }
                    }
                }

                // Same matching over the temp list; an exception in the first pass, such as a null
                // CurrentFilePath, skips this pass as well.
                if (fileInfoListtamp.Count > 0)
                {
                    foreach (var fileInfo in fileInfoListtamp)
                    {
                        if (File.Exists(fileInfo.FullName))
                        {
                            foreach (var item in ChanneChangeVideo)
                            {
                                if (item.CurrentFilePath.Equals(fileInfo.FullName))
                                {
                                    File.Delete(fileInfo.FullName);
                                }
                                string RepairfilePath = item.CurrentFilePath + ".ts";
                                if (File.Exists(RepairfilePath))
                                {
                                    File.Delete(RepairfilePath);
                                }
                            }
                        }
                    }
                }

            }
            catch { }
        }


        /// <summary>
        /// Returns ScreenRecorderFindFiles_temp\&lt;today as yyyyMMdd&gt;\videoName and creates the
        /// dated folder; it returns "" on failure.
        /// </summary>
        public static string GetFindVideoPath(string videoName)
        {
            try
            {
                string DeletVideoTempPath = System.IO.Path.Combine(CreateFileDirectoryIfNeed("ScreenRecorderFindFiles_temp"), DateTime.Now.ToString("yyyyMMdd"));
                if (!System.IO.Directory.Exists(DeletVideoTempPath))
                {
                    System.IO.Directory.CreateDirectory(DeletVideoTempPath);
                }
                return System.IO.Path.Combine(DeletVideoTempPath, videoName);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Same scheme under ScreenRecorderDeletFiles_temp; because the folder is named after
        /// today's date, a copy is only found again on the day it was made.
        /// </summary>
        public static string GetDeletTempVideoPathForFind(string videoName)
        {
            try
            {
                string DeletVideoTempPath = System.IO.Path.Combine(CreateFileDirectoryIfNeed("ScreenRecorderDeletFiles_temp"), DateTime.Now.ToString("yyyyMMdd"));
                if (!System.IO.Directory.Exists(DeletVideoTempPath))
                {
                    System.IO.Directory.CreateDirectory(DeletVideoTempPath);
                }
                return System.IO.Path.Combine(DeletVideoTempPath, videoName);
            }
            catch (Exception)
            {
                return "";
            }
        }


        public static void SaveVideoToDeletTemp(string videoName, string sourcePath)
        {
            try
            {
                string newVideoPath = GetDeletTempVideoPathForFind(videoName);
                // File.Copy without overwrite throws if the target exists; the exception is
                // swallowed, so an earlier copy from the same day is kept.
                File.Copy(sourcePath, newVideoPath);
            }
            catch (Exception)
            {
            }
        }

        public static void SaveTempVideoToDeltTemp(FileInfo fileInfo)
        {
            SaveVideoToDeletTemp(fileInfo.Name, fileInfo.FullName);

        }
        /// <summary>
        /// Looks only in today's dated folder, so copies from earlier days are left in place.
        /// </summary>
        public static void DeletTempDeletFile(string fileName)
        {
            try
            {
                string savePath = GetDeletTempVideoPathForFind(fileName);
                if (File.Exists(savePath))
                {
                    File.Delete(savePath);
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Returns true once at least seven days have passed since PaymentConfig.newConfigPath was
        /// created. Example: an age of 3 days leaves a difference of 4 days and returns false; 8
        /// days leaves −1 day and returns true; exactly 7 days leaves 0 and returns true.
        /// Exceptions return false.
        /// </summary>
        public static bool IsCanDeletTempVideo()
        {
            try
            {
                var ss = File.GetCreationTime(PaymentConfig.newConfigPath);
                TimeSpan dsDiff = new TimeSpan(7, 0, 0, 0);
                var diff = dsDiff - (DateTime.Now - File.GetCreationTime(PaymentConfig.newConfigPath));
                if (diff > new TimeSpan(0))
                {
                    return false;
                }
                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the given files in order; the first failure stops the rest silently.
        /// </summary>
        public static void DeletTempOfDeletVideo(List<FileInfo> fileList)
        {
            try
            {
                foreach (FileInfo fileInfo in fileList)
                {
                    if (File.Exists(fileInfo.FullName))
                    {
                        File.Delete(fileInfo.FullName);
                    }
                }
            }
            catch (Exception)
            {
            }

        }


        /// <summary>
        /// Deletes the files that Utils.Director places in the list for the
        /// ScreenRecorderDeletFiles_temp folder, on a started background task. The caller does not
        /// wait, and errors are swallowed.
        /// </summary>
        public static void DeletAllDeletTempVideo()
        {
            Task t = new Task(async () =>
            {
                try
                {
                    List<FileInfo> fileListFileInfo = new List<FileInfo>();
                    ScreenRecorderPlus.Core.Utils.Utils.Director(CreateFileDirectoryIfNeed("ScreenRecorderDeletFiles_temp"), fileListFileInfo);
                    foreach (var fileInfo in fileListFileInfo)
                    {
                        if (File.Exists(fileInfo.FullName))
                        {
                            File.Delete(fileInfo.FullName);
                        }
                    }
                }
                catch { }
            });
            t.Start();
        }
    }
}
