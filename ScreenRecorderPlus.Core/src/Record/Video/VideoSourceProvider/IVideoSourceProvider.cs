using System;
using System.Drawing;
using AForge.Video;
using AForge.Video.FFMPEG;

namespace ScreenRecorderPlus.Core.Record.Video.VideoSourceProvider
{
    /// <summary>
    /// A video source the Recorder records from. Start writes "&lt;name&gt;Screen.mp4" in the save
    /// folder (GameSourceProvider writes the finished file itself).
    /// </summary>
    public interface IVideoSourceProvider : IDisposable
    {
        Rectangle RecordRegion { get; set; }
        IVideoSource VideoSource { get; set; }
        VideoFileWriter VideoWriter { get; set; }
        void Start();
        void Pause();
        void Continue();
        void Stop();
    }
}
