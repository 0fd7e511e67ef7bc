/*
 * Contract for an audio source that is driven by start, pause, resume and stop calls.
 */
namespace ScreenRecorderPlus.Core.MediaProvider.Audio
{
    /// <summary>
    /// Delivers a batch of byte buffers together with an int time span.
    /// </summary>
    public delegate void CaptureData(byte[][] buffers, int timeSpan);
    public interface IAudioProvider
    {
        void StartCapture();
        void PauseCapture();
        void ResumeCapture();
        void StopCapture();
        event CaptureData Captured;
        void Dispose();
    }
}
