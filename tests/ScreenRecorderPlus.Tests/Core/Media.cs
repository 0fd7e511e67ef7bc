/*
 * Helpers for the core tests that make and inspect small media files by running ffmpeg and ffprobe
 * as child processes. TempDir points FFmpegUtil at the ffmpeg found on PATH and creates a new
 * folder. Clip writes a test video into it, and Duration and FirstFrameRed read results back. Each
 * of these goes through Run, which fails the test on a non-zero exit.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using ScreenRecorderPlus.Core.Utils;
using Xunit;

namespace ScreenRecorderPlus.Tests.Core
{
    /// <summary>
    /// Core tests share static settings (the ffmpeg location, RecordingConfig), so they run one at a
    /// time. ffmpeg is Debian's, found on PATH.
    /// </summary>
    [CollectionDefinition("Core", DisableParallelization = true)]
    public class CoreCollection { }

    internal static class Media
    {
        public static string TempDir()
        {
            FFmpegUtil.FFmpegPath = "ffmpeg";
            string dir = Path.Combine(Path.GetTempPath(), "srp-core-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Run(string program, string arguments)
        {
            var info = new ProcessStartInfo(program, arguments) { RedirectStandardOutput = true, RedirectStandardError = true };
            using var process = Process.Start(info);
            // Stderr is read asynchronously while stdout is read to its end, so neither pipe can
            // fill up and stall the child. On failure, stderr becomes the assertion message.
            var errors = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, errors.Result);
            return output;
        }

        /// <summary>A tiny clip with a tone: one second of each colour given, every frame a key frame.</summary>
        public static string Clip(string dir, string name, params string[] colours)
        {
            string path = Path.Combine(dir, name);
            string inputs = "", chain = "";
            // Each colour is its own one-second lavfi input. Two colours give inputs 0 and 1 and
            // the chain "[0:v][1:v]", so the sine tone becomes input 2, mapped as 2:a.
            for (int i = 0; i < colours.Length; i++)
            {
                inputs += $" -f lavfi -i color=c={colours[i]}:s=32x32:r=10:d=1";
                chain += $"[{i}:v]";
            }
            // -g 1 makes every frame a key frame, and -shortest ends the output with the shorter
            // stream.
            Run("ffmpeg", $"-v error -y{inputs} -f lavfi -i sine=d={colours.Length} -filter_complex \"{chain}concat=n={colours.Length}[v]\" -map [v] -map {colours.Length}:a -g 1 -c:v libx264 -pix_fmt yuv420p -c:a aac -shortest \"{path}\"");
            return path;
        }

        /// <summary>
        /// Invariant culture keeps the decimal point that ffprobe prints parsable under any locale.
        /// </summary>
        public static double Duration(string path) =>
            double.Parse(Run("ffprobe", $"-v error -show_entries format=duration -of csv=p=0 \"{path}\""), CultureInfo.InvariantCulture);

        /// <summary>Red value (0-255) of the first frame.</summary>
        public static int FirstFrameRed(string path)
        {
            string raw = Path.Combine(Path.GetDirectoryName(path), Guid.NewGuid() + ".rgb");
            Run("ffmpeg", $"-v error -i \"{path}\" -frames:v 1 -f rawvideo -pix_fmt rgb24 \"{raw}\"");
            // In rgb24 the first byte is the red value of the top-left pixel.
            return File.ReadAllBytes(raw)[0];
        }
    }
}
