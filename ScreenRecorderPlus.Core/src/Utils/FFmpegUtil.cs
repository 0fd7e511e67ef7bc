using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace ScreenRecorderPlus.Core.Utils
{
    /// <summary>
    /// Runs the ffmpeg program. Its location is FFmpegPath, by default FFMPEG\ffmpeg.exe beside the
    /// program. Progress events carry the position ffmpeg has reached in its output.
    /// </summary>
    public static class FFmpegUtil
    {
        public static string FFmpegPath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FFMPEG", "ffmpeg.exe");

        public static event Action<TimeSpan> CompoundProgress;
        public static event Action<TimeSpan> InitResolutionProgress;
        public static event Action<TimeSpan> Convert2GifProgress;

        /// <summary>
        /// Runs ffmpeg with the given arguments; true when it succeeds.
        /// </summary>
        public static bool FFMpengCombinVideo(string arguments)
        {
            return Run(arguments, null);
        }

        /// <summary>
        /// Writes the inputs (a video and/or an audio track) into one file whose container and
        /// codecs follow its extension; a .gif output reports Convert2GifProgress.
        /// </summary>
        public static bool Compound(string outputPath, params string[] inputPaths)
        {
            string arguments = "";
            foreach (var input in inputPaths)
                arguments += $" -i \"{input}\"";
            return Run(arguments + $" \"{outputPath}\"", outputPath.EndsWith(".gif", StringComparison.OrdinalIgnoreCase) ? Convert2GifProgress : CompoundProgress);
        }

        private static bool Run(string arguments, Action<TimeSpan> progress)
        {
            var info = new ProcessStartInfo(FFmpegPath, "-y -hide_banner" + arguments)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                CreateNoWindow = true
            };
            using (var process = Process.Start(info))
            {
                // ffmpeg reports "time=hh:mm:ss.ff" on stderr as it goes.
                string line;
                while ((line = process.StandardError.ReadLine()) != null)
                {
                    var match = Regex.Match(line, @"time=(\d+:\d\d:\d\d\.\d+)");
                    if (match.Success)
                        progress?.Invoke(TimeSpan.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture));
                }
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }
    }
}
