using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using NAudio.Wave;
using ScreenRecorderPlus.Core.Classes;

[assembly: InternalsVisibleTo("ScreenRecorderPlus.Tests")]

namespace ScreenRecorderPlus.Core.Configs
{
    /// <summary>
    /// The options and state of the recording in progress. The client sets them under the names on
    /// the left; the recording code reads some of them under the older names that follow them.
    /// </summary>
    public static class RecordingConfig
    {
        /// <summary>Bit rates of the five qualities (index = VideoQuality, 0 = original).</summary>
        private static readonly int[] BitRates = { 44236800, 18432000, 10368000, 4608000, 1536000 };

        public static string SavePath { get; set; }
        public static string CurrentSavePath { get => SavePath; set => SavePath = value; }
        public static string SaveFileName { get; set; }
        public static string CurrentFileName { get => SaveFileName; set => SaveFileName = value; }
        /// <summary>The lower-case extension of the output, e.g. "mp4" or "mp3".</summary>
        public static string RecordFormat { get; set; } = "mp4";
        public static string CurrentExtension { get => RecordFormat; set => RecordFormat = value; }
        public static string tempSavePath { get; set; }

        /// <summary>0 full screen, 1 region (RecordRect), 2 audio only, 3 camera.</summary>
        public static int RecordMode { get; set; }
        public static Rectangle RecordRect { get; set; }
        /// <summary>0 no audio, 1 speaker, 2 microphone, 3 both.</summary>
        public static int AudioModel { get; set; }
        public static int AudioOption { get => AudioModel; set => AudioModel = value; }
        public static float AudioAmptifyRate { get; set; } = 1;
        public static double SpeakerVoice => AudioAmptifyRate;
        public static float MicAmptifyRate { get; set; } = 1;
        public static double MicphoneVoice => MicAmptifyRate;
        public static int FPS { get; set; } = 30;
        public static int SelectedFPS { get => FPS; set => FPS = value; }
        public static int VideoQuality { get; set; } = 2;
        public static int SelectedBitRate => BitRates[VideoQuality];
        public static bool IsCapureMouse { get; set; } = true;
        public static bool RecordMouse => IsCapureMouse;
        public static bool IsShowMouseClickOrScroll { get; set; }
        public static bool RecordMouseClickAndScroll => IsShowMouseClickOrScroll;
        public static bool IsCompatibleMode { get; set; }
        public static bool IsVip { get; set; }
        /// <summary>The user's time limit in milliseconds; 0 means none.</summary>
        public static int RecordMillisecondLimit { get; set; }

        public static RecordStatus GetRecordStatus { get; set; }
        /// <summary>Wall time the video writer started and the paused time since then.</summary>
        public static DateTime BeginTime { get; set; }
        public static TimeSpan ParseSpan { get; set; }
        /// <summary>The one-second timer of the main window's time display, when it keeps one.</summary>
        public static System.Windows.Threading.DispatcherTimer RecordTimer { get; set; }
        /// <summary>Length of the recording being finished (the progress window's 100 %).</summary>
        public static TimeSpan RecordTime { get; set; }
        /// <summary>Format of the speaker capture, which the microphone capture follows.</summary>
        public static WaveFormat MixFormat { get; set; }
    }
}
