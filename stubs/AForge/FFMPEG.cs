// Stand-in for AForge.Video.FFMPEG (the video encoder): keeps what it was opened with and counts
// the frames it is given; it writes no file. Only the members the program calls.
using System;
using System.Drawing;

namespace AForge.Video.FFMPEG
{
    public enum VideoCodec { Default = -1, MPEG4 = 0, WMV1, WMV2, MSMPEG4v2, MSMPEG4v3, H263P, FLV1, MPEG2, Raw }

    public class VideoFileWriter : IDisposable
    {
        public bool IsOpen { get; private set; }
        public string FileName { get; private set; }
        public int BitRate { get; private set; }
        public long FrameCount { get; private set; }

        public void Open(string fileName, int width, int height, int frameRate, VideoCodec codec, int bitRate)
        {
            FileName = fileName;
            BitRate = bitRate;
            IsOpen = true;
        }

        public void WriteVideoFrame(Bitmap frame, TimeSpan timestamp)
        {
            if (!IsOpen) throw new System.IO.IOException("Video file is not open.");
            FrameCount++;
        }

        public void Close() => IsOpen = false;
        public void Dispose() => Close();
    }
}
