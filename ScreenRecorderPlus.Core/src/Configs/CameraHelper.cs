using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AForge.Video.DirectShow;
using ScreenRecorderPlus.Core.Record;
using ScreenRecorderPlus.Core.Utils;

namespace ScreenRecorderPlus.Core.Configs
{
    public static class CameraHelper
    {
        /// <summary>
        /// Makes the camera window for a device; the client sets it (Core cannot reference the
        /// client's views).
        /// </summary>
        public static Func<string, Window> CreateCameraWindow { get; set; }

        public static bool CheckCameraDevice()
        {
            return new FilterInfoCollection(FilterCategory.VideoInputDevice).Count > 0;
        }

        /// <summary>
        /// The moniker of the first camera, or null when there is none.
        /// </summary>
        public static string GetCameraDevice()
        {
            return new FilterInfoCollection(FilterCategory.VideoInputDevice).FirstOrDefault()?.MonikerString;
        }

        /// <summary>
        /// Opens the camera window on the first camera and returns it.
        /// </summary>
        public static Window ShowCamera()
        {
            var window = CreateCameraWindow?.Invoke(GetCameraDevice());
            window?.Show();
            return window;
        }

        /// <summary>
        /// Copies the part of the input that starts at ss and lasts t into the output.
        /// </summary>
        public static bool ExportVideo(string inputPath, TimeSpan ss, TimeSpan t, string outputPath)
        {
            return FFmpegUtil.FFMpengCombinVideo(string.Format(CultureInfo.InvariantCulture, " -ss {0} -t {1} -accurate_seek -i \"{2}\" -codec copy -avoid_negative_ts 1 \"{3}\"",
                ss.TotalSeconds, t.TotalSeconds, inputPath, outputPath));
        }

        /// <summary>
        /// Joins the recorded segments, in order, into one file: each segment is copied to
        /// "&lt;segment&gt;.ts" and the pieces are concatenated.
        /// </summary>
        public static Task<bool> CombineVideo(List<RecorderChanneTimesModel> segments, string outputPath)
        {
            return Task.Run(() =>
            {
                foreach (var segment in segments)
                {
                    if (!FFmpegUtil.FFMpengCombinVideo($" -i \"{segment.CurrentFilePath}\" -codec copy -f mpegts \"{segment.CurrentFilePath}.ts\""))
                        return false;
                }
                string pieces = string.Join("|", segments.Select(x => x.CurrentFilePath + ".ts"));
                string aacFilter = outputPath.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase) ? " -bsf:a aac_adtstoasc" : "";
                return FFmpegUtil.FFMpengCombinVideo($" -i \"concat:{pieces}\" -codec copy{aacFilter} \"{outputPath}\"") && File.Exists(outputPath);
            });
        }
    }
}
