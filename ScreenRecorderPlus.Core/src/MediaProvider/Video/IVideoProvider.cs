/*
 * Contract for a screen source with the same start, pause, resume and stop lifecycle as the audio
 * provider.
 */
using System.Drawing;

namespace ScreenRecorderPlus.Core.MediaProvider.Video
{
    /// <summary>
    /// Each capture hands over one System.Drawing Image with an int time span.
    /// </summary>
    public delegate void CaptureScreen(Image image, int timeSpan);
    public interface IVideoProvider
    {
        void StartCapture();
        void PauseCapture();
        void ResumeCapture();
        void StopCapture();
        event CaptureScreen Captured;
        void Dispose();
    }
}
