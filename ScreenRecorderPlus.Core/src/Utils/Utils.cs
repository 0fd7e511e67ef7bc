using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using ScreenRecorderPlus.Core.Configs;

namespace ScreenRecorderPlus.Core.Utils
{
    public static class Utils
    {
        private const double GB = 1024 * 1024 * 1024;

        /// <summary>
        /// Saves the whole virtual screen as PNG; without a file name it goes to the dated folder
        /// of the save folder.
        /// </summary>
        public static void DoScreenShots(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                string folder = Path.Combine(SettingConfigSingletonProvider.GetInstance.DefaultPath, "ScreenRecorderFiles", DateTime.Now.ToString("yyyyMMdd"));
                Directory.CreateDirectory(folder);
                fileName = Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".png");
            }
            Rectangle screen = SystemInformation.VirtualScreen;
            using (var bitmap = new Bitmap(screen.Width, screen.Height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.CopyFromScreen(screen.Location, Point.Empty, screen.Size);
                bitmap.Save(fileName, ImageFormat.Png);
            }
        }

        /// <summary>
        /// Screen pixels per WPF unit, e.g. 1.25 at 120 DPI.
        /// </summary>
        public static double DpiRatio()
        {
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                return g.DpiX / 96.0;
        }

        /// <summary>
        /// Free space of the drive in GB (two decimals); 0 when the drive cannot be read.
        /// </summary>
        public static double GetHardDiskSpace(string driveRoot)
        {
            try
            {
                return Math.Round(new DriveInfo(driveRoot).AvailableFreeSpace / GB, 2);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Hours of recording that fit in the drive's free space at the bit rate of the selected
        /// quality (one decimal).
        /// </summary>
        public static double GetExpectedTime(string driveRoot)
        {
            return Math.Round(GetHardDiskSpace(driveRoot) * GB * 8 / RecordingConfig.SelectedBitRate / 3600, 1);
        }

        /// <summary>
        /// Adds every file under the folder, subfolders included, to the list.
        /// </summary>
        public static void Director(string dir, List<FileInfo> list)
        {
            var folder = new DirectoryInfo(dir);
            list.AddRange(folder.GetFiles());
            foreach (var sub in folder.GetDirectories())
                Director(sub.FullName, list);
        }
    }
}
