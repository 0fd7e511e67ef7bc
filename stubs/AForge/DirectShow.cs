// Stand-in for AForge.Video.DirectShow (cameras): one stand-in camera that delivers blank
// 640x480 frames at 30 fps. Only the members the program calls.
using System.Collections.Generic;
using System.Drawing;
using AForge.Video;

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public const string VideoInputDevice = "{860BB310-5D01-11d0-BD3B-00A0C911CE86}";
    }

    public class FilterInfo
    {
        public FilterInfo(string name, string monikerString) { Name = name; MonikerString = monikerString; }
        public string Name { get; }
        public string MonikerString { get; }
    }

    public class FilterInfoCollection : List<FilterInfo>
    {
        public FilterInfoCollection(string category)
        {
            // AForge lists the system's installed devices; this stub lists one fixed device, and
            // none for other categories.
            if (category == FilterCategory.VideoInputDevice) Add(new FilterInfo("Stand-in camera", "stand-in-camera"));
        }
    }

    public class VideoCapabilities
    {
        public Size FrameSize { get; set; }
        public int AverageFrameRate { get; set; }
        public int BitCount { get; set; }
    }

    public class VideoCaptureDevice : VideoSourceBase
    {
        /// <summary>
        /// The moniker is ignored here; AForge opens the device it names.
        /// </summary>
        public VideoCaptureDevice(string monikerString) { FrameInterval = 1000 / 30; }
        public VideoCapabilities[] VideoCapabilities { get; } = { new VideoCapabilities { FrameSize = new Size(640, 480), AverageFrameRate = 30, BitCount = 24 } };
        public VideoCapabilities VideoResolution { get; set; }
        protected override Bitmap NextFrame() => new Bitmap(VideoResolution.FrameSize.Width, VideoResolution.FrameSize.Height);
    }
}
