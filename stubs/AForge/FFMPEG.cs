// Stand-in for AForge.Video.FFMPEG (the video encoder): hands the encoding on to the ffmpeg
// program, FFMPEG\ffmpeg.exe beside the program (where Core's FFmpegUtil runs it) or else ffmpeg
// on the PATH, which reads the frames' raw pixels from its standard input. Only the members the
// program calls.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace AForge.Video.FFMPEG
{
    public enum VideoCodec { Default = -1, MPEG4 = 0, WMV1, WMV2, MSMPEG4v2, MSMPEG4v3, H263P, FLV1, MPEG2, Raw }

    public class VideoFileWriter : IDisposable
    {
        private readonly object gate = new object();
        private Process ffmpeg;
        private byte[] pixels;
        private int width, height, frameRate;
        private long framesWritten;

        /// <summary>The ffmpeg program the stand-ins run.</summary>
        public static string FFmpegPath
        {
            get
            {
                string besideProgram = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FFMPEG", "ffmpeg.exe");
                return File.Exists(besideProgram) ? besideProgram : "ffmpeg";
            }
        }

        /// <summary>
        /// Starts ffmpeg writing fileName from BGRA frames of the given size and rate; Default
        /// leaves the codec to ffmpeg (by the file's extension).
        /// </summary>
        public void Open(string fileName, int width, int height, int frameRate, VideoCodec codec, int bitRate)
        {
            string videoCodec = codec == VideoCodec.Default ? "" : $" -c:v {codec.ToString().ToLowerInvariant()}";
            var info = new ProcessStartInfo(FFmpegPath,
                $"-y -hide_banner -loglevel error -f rawvideo -pix_fmt bgra -s {width}x{height} -r {frameRate} -i -{videoCodec} -b:v {bitRate} -pix_fmt yuv420p \"{fileName}\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                CreateNoWindow = true
            };
            try
            {
                ffmpeg = Process.Start(info);
            }
            catch (Exception e)
            {
                throw new IOException("Cannot start ffmpeg: " + e.Message, e);
            }
            this.width = width;
            this.height = height;
            this.frameRate = frameRate;
            pixels = new byte[width * height * 4];
            framesWritten = 0;
        }

        /// <summary>
        /// Writes the frame at its timestamp: a frame whose slot is already written is dropped, and
        /// the slots since the last frame are filled with this one.
        /// </summary>
        public void WriteVideoFrame(Bitmap frame, TimeSpan timestamp)
        {
            lock (gate)
            {
                if (ffmpeg == null) throw new IOException("Video file is not open.");
                long slot = (long)(timestamp.TotalSeconds * frameRate);
                if (slot < framesWritten) return;
                BitmapData data = frame.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
                }
                finally
                {
                    frame.UnlockBits(data);
                }
                for (; framesWritten <= slot; framesWritten++)
                    ffmpeg.StandardInput.BaseStream.Write(pixels, 0, pixels.Length);
            }
        }

        /// <summary>Ends ffmpeg's input and waits until it has finished the file.</summary>
        public void Close()
        {
            lock (gate)
            {
                if (ffmpeg == null) return;
                try
                {
                    ffmpeg.StandardInput.Close();
                }
                catch (IOException)
                {
                    // ffmpeg has already ended.
                }
                ffmpeg.WaitForExit();
                ffmpeg.Dispose();
                ffmpeg = null;
            }
        }

        public void Dispose() => Close();
    }
}
