// Stand-in for AForge.Video (capture devices): a source keeps its running state and raises
// NewFrame from its own thread until it is told to stop. Only the members the program calls.
using System;
using System.Drawing;
using System.Threading;

namespace AForge.Video
{
    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);

    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame) { Frame = frame; }
        public Bitmap Frame { get; }
    }

    public interface IVideoSource
    {
        event NewFrameEventHandler NewFrame;
        bool IsRunning { get; }
        void Start();
        void SignalToStop();
        void WaitForStop();
        void Stop();
    }

    /// <summary>Shared frame loop of the stand-in sources.</summary>
    public abstract class VideoSourceBase : IVideoSource
    {
        private Thread thread;
        private volatile bool stopRequested;
        public event NewFrameEventHandler NewFrame;
        protected int FrameInterval { get; set; } = 100;
        public bool IsRunning => thread != null && thread.IsAlive;
        protected abstract Bitmap NextFrame();

        public void Start()
        {
            if (IsRunning) return;
            stopRequested = false;
            thread = new Thread(() =>
            {
                while (!stopRequested)
                {
                    using (Bitmap frame = NextFrame())
                        NewFrame?.Invoke(this, new NewFrameEventArgs(frame));
                    Thread.Sleep(FrameInterval);
                }
            }) { IsBackground = true };
            thread.Start();
        }

        public void SignalToStop() => stopRequested = true;
        public void WaitForStop() => thread?.Join();
        public void Stop() { SignalToStop(); WaitForStop(); }
    }

    /// <summary>Captures a region of the screen at the given frame interval (ms).</summary>
    public class ScreenCaptureStream : VideoSourceBase
    {
        private readonly Rectangle region;
        public ScreenCaptureStream(Rectangle region, int frameInterval) { this.region = region; FrameInterval = frameInterval; }

        protected override Bitmap NextFrame()
        {
            var frame = new Bitmap(region.Width, region.Height);
            using (Graphics g = Graphics.FromImage(frame))
                g.CopyFromScreen(region.Location, Point.Empty, region.Size);
            return frame;
        }
    }
}
