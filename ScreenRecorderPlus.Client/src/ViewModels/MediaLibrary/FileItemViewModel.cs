using System;
using System.IO;
using System.Text;
using GalaSoft.MvvmLight;

namespace ScreenRecorderPlus.Client.ViewModels.MediaLibrary
{
    /// <summary>
    /// One recording in the media library.
    /// </summary>
    public class FileItemViewModel : ViewModelBase
    {
        /// <summary>
        /// The broken recording the repair window works on; set when the user asks for a repair.
        /// </summary>
        public static string RepairVideoPath { get; set; }

        public FileInfo ThisFile { get; set; }

        private string displayName;
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; RaisePropertyChanged(() => DisplayName); }
        }

        private string fileInfoText;
        public string FileInfoText
        {
            get { return fileInfoText; }
            set { fileInfoText = value; RaisePropertyChanged(() => FileInfoText); }
        }

        private bool isBroken;
        public bool IsBroken
        {
            get { return isBroken; }
            set { isBroken = value; RaisePropertyChanged(() => IsBroken); }
        }

        private bool isNewFile;
        public bool IsNewFile
        {
            get { return isNewFile; }
            set { isNewFile = value; RaisePropertyChanged(() => IsNewFile); }
        }

        /// <summary>
        /// Reads the file's name, size and date, and whether it can be played: an empty file, or
        /// an MP4 whose recording was cut off before its index (the "moov" box) was written, is
        /// broken; that is what the repair tool mends.
        /// </summary>
        public void Load()
        {
            ThisFile.Refresh();
            DisplayName = ThisFile.Name;
            FileInfoText = $"{ThisFile.LastWriteTime:yyyy-MM-dd HH:mm}  {ThisFile.Length / 1024.0 / 1024.0:0.##}MB";
            IsBroken = ThisFile.Length == 0
                || (ThisFile.Extension.Equals(".mp4", StringComparison.OrdinalIgnoreCase) && !HasMoovBox(ThisFile.FullName));
        }

        /// <summary>
        /// Marks the item as the recording that has just been saved.
        /// </summary>
        public void NewFilePrompt()
        {
            IsNewFile = true;
        }

        private static bool HasMoovBox(string path)
        {
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(path)))
                {
                    var stream = reader.BaseStream;
                    while (stream.Length - stream.Position >= 8)
                    {
                        long start = stream.Position;
                        byte[] head = reader.ReadBytes(8);
                        long size = (uint)(head[0] << 24 | head[1] << 16 | head[2] << 8 | head[3]);
                        string type = Encoding.ASCII.GetString(head, 4, 4);
                        if (type == "moov")
                            return true;
                        if (size == 1)
                        {
                            byte[] large = reader.ReadBytes(8);
                            if (large.Length < 8)
                                return false;
                            Array.Reverse(large);
                            size = BitConverter.ToInt64(large, 0);
                        }
                        if (size == 0 || size < 8)
                            return false;
                        stream.Position = start + size;
                    }
                    return false;
                }
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
