using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight;
using ScreenRecorderPlus.Client.Classes.ABTest;
using ScreenRecorderPlus.Core.Configs;

namespace ScreenRecorderPlus.Client.ViewModels.MediaLibrary
{
    /// <summary>
    /// The media library: the recordings saved under DefaultPath\ScreenRecorderFiles, newest
    /// first, and the unsaved recordings left in the temp folder.
    /// </summary>
    public class MediaLibraryPageViewModel : ViewModelBase
    {
        /// <summary>
        /// The formats the recorder writes; anything else in the folders (.ts pieces, audio
        /// tracks being mixed) is not a recording.
        /// </summary>
        private static readonly string[] MediaExtensions = { ".mp4", ".avi", ".flv", ".mp3", ".gif" };

        public ObservableCollection<FileItemViewModel> FilteredMediaFiles { get; } = new ObservableCollection<FileItemViewModel>();

        /// <summary>
        /// Lists the saved recordings and refreshes FilteredMediaFiles (newest first). Items of
        /// files already listed are kept, with their state.
        /// </summary>
        public List<FileInfo> GetVideoFiles()
        {
            var files = ListMediaFiles(Path.Combine(SettingConfigSingletonProvider.GetInstance.DefaultPath, "ScreenRecorderFiles"));
            var items = files.AsEnumerable().Reverse().Select(file =>
                FilteredMediaFiles.FirstOrDefault(v => v.ThisFile.FullName == file.FullName) ?? new FileItemViewModel { ThisFile = file }).ToList();
            FilteredMediaFiles.Clear();
            foreach (var item in items)
            {
                item.Load();
                FilteredMediaFiles.Add(item);
            }
            return files;
        }

        /// <summary>
        /// The recordings in the temp folder that non-VIP recordings are written to, oldest
        /// first, so the last one is the newest.
        /// </summary>
        public List<FileInfo> GetCurrentTempVideoFiles()
        {
            return ListMediaFiles(PathUtils.CreateFileDirectoryIfNeed("ScreenRecorderFiles_temp"));
        }

        /// <summary>
        /// Shows the files on disk again.
        /// </summary>
        public void ReloadUI()
        {
            GetVideoFiles();
        }

        private static List<FileInfo> ListMediaFiles(string folder)
        {
            var files = new List<FileInfo>();
            if (Directory.Exists(folder))
            {
                ScreenRecorderPlus.Core.Utils.Utils.Director(folder, files);
            }
            return files.Where(f => MediaExtensions.Contains(f.Extension.ToLowerInvariant()))
                .OrderBy(f => f.LastWriteTime).ToList();
        }
    }
}
