using System;
using System.IO;
using System.Threading.Tasks;
using NAudio.Wave;
using ScreenRecorderPlus.Core.Classes;
using ScreenRecorderPlus.Core.Configs;

namespace ScreenRecorderPlus.Core.Record.Audio
{
    /// <summary>
    /// Records what the default speaker plays (WASAPI loopback) to "Speaker.wav". Its format
    /// becomes the shared mix format, so the microphone capture made after it matches it.
    /// </summary>
    class LoopbackCaptureProvider : IAudioProvider
    {
        private readonly WasapiLoopbackCapture capture;
        private readonly WaveFileWriter writer;
        public bool CaptureComplete { get; set; }
        /// <summary>Peak level (0 to 1) of each captured buffer.</summary>
        public event Action<float> SoundWaveChanged;

        public LoopbackCaptureProvider()
        {
            capture = new WasapiLoopbackCapture();
            RecordingConfig.MixFormat = capture.WaveFormat;
            writer = new WaveFileWriter(Path.Combine(RecordingConfig.CurrentSavePath, RecordingConfig.CurrentFileName + "Speaker.wav"), capture.WaveFormat);
            capture.DataAvailable += (s, a) =>
            {
                // Paused time is left out of the file.
                if (RecordingConfig.GetRecordStatus != RecordStatus.Recording) return;
                writer.Write(a.Buffer, 0, a.BytesRecorded);
                SoundWaveChanged?.Invoke(Peak(capture.WaveFormat, a));
            };
            capture.RecordingStopped += (s, a) =>
            {
                writer.Dispose();
                CaptureComplete = true;
            };
        }

        /// <summary>Peak of a 16-bit PCM or 32-bit float buffer.</summary>
        internal static float Peak(WaveFormat format, WaveInEventArgs a)
        {
            float peak = 0;
            if (format.Encoding == WaveFormatEncoding.IeeeFloat || format.BitsPerSample == 32)
                for (int i = 0; i + 4 <= a.BytesRecorded; i += 4)
                    peak = Math.Max(peak, Math.Abs(BitConverter.ToSingle(a.Buffer, i)));
            else
                for (int i = 0; i + 2 <= a.BytesRecorded; i += 2)
                    peak = Math.Max(peak, Math.Abs(BitConverter.ToInt16(a.Buffer, i) / 32768f));
            return peak;
        }

        public void Start()
        {
            capture.StartRecording();
        }

        public Task Stop()
        {
            capture.StopRecording();
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            capture.Dispose();
        }
    }
}
