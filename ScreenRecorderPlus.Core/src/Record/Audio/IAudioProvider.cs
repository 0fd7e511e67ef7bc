using System;
using System.Threading.Tasks;

namespace ScreenRecorderPlus.Core.Record.Audio
{
    /// <summary>
    /// An audio capture that writes its own WAV file. Stop asks the capture to end; CaptureComplete
    /// is set once its file is closed.
    /// </summary>
    interface IAudioProvider : IDisposable
    {
        bool CaptureComplete { get; set; }
        void Start();
        Task Stop();
    }
}
