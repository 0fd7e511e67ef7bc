/*
 * Captures a screen rectangle and writes each frame to an MPEG-4 file. Each frame is stamped with
 * its wall-clock time since BeginTime, minus ParseSpan. Start opens the writer, resets both clock
 * values and only then starts the source. Frames are written only while the writer exists and the
 * status is Recording. Pause and Continue do nothing here: Recorder adds each pause's length to
 * ParseSpan, so timestamps close the gap. FullScreenSourceProvider is the same capture, set to the
 * primary screen's bounds.
 */
using System;
using System.Drawing;
using System.IO;
using AForge.Video;
using AForge.Video.FFMPEG;
using ScreenRecorderPlus.Core.Classes;
using ScreenRecorderPlus.Core.Configs;

namespace ScreenRecorderPlus.Core.Record.Video.VideoSourceProvider
{
    /// <summary>
    /// Captures a region of the screen (GDI) at the selected frame rate and writes it to
    /// "&lt;name&gt;Screen.mp4". Frames that arrive while paused are dropped.
    /// </summary>
    public class RegionSourceProvider : IVideoSourceProvider
    {
        public Rectangle RecordRegion { get; set; }
        public IVideoSource VideoSource { get; set; }
        public VideoFileWriter VideoWriter { get; set; }

        public RegionSourceProvider(Rectangle region)
        {
            RecordRegion = region;
            // The frame interval is in whole milliseconds by integer division, e.g. 30 fps gives
            // 1000 / 30 = 33 ms.
            VideoSource = new ScreenCaptureStream(region, 1000 / RecordingConfig.SelectedFPS);
            VideoSource.NewFrame += (s, e) =>
            {
                // A frame that arrives 10 s after BeginTime, with 2 s spent paused, is stamped 8
                // s.
                if (VideoWriter != null && RecordingConfig.GetRecordStatus == RecordStatus.Recording)
                    VideoWriter.WriteVideoFrame(e.Frame, DateTime.Now - RecordingConfig.BeginTime - RecordingConfig.ParseSpan);
            };
        }

        public void Start()
        {
            VideoWriter = new VideoFileWriter();
            VideoWriter.Open(Path.Combine(RecordingConfig.CurrentSavePath, RecordingConfig.CurrentFileName + "Screen.mp4"),
                RecordRegion.Width, RecordRegion.Height, RecordingConfig.SelectedFPS, VideoCodec.MPEG4, RecordingConfig.SelectedBitRate);
            // Resetting before the source starts makes the first frame's timestamp start near
            // zero.
            RecordingConfig.ParseSpan = TimeSpan.Zero;
            RecordingConfig.BeginTime = DateTime.Now;
            VideoSource.Start();
        }

        public void Pause()
        {
        }

        public void Continue()
        {
        }

        public void Stop()
        {
            // The source is stopped before the writer closes, so no new frame arrives at a closed
            // writer.
            VideoSource.Stop();
            VideoWriter.Dispose();
        }

        public void Dispose()
        {
            VideoSource?.Stop();
            VideoWriter?.Dispose();
            // Clearing the writer makes the frame handler skip any frame that still comes in.
            VideoWriter = null;
        }
    }

    /// <summary>
    /// The whole primary screen.
    /// </summary>
    public class FullScreenSourceProvider : RegionSourceProvider
    {
        public FullScreenSourceProvider() : base(System.Windows.Forms.Screen.PrimaryScreen.Bounds)
        {
        }
    }
}
