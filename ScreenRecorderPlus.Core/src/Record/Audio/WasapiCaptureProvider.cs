using AForge.Video;
using NAudio.Wave;
using ScreenRecorderPlus.Core.Classes;
using ScreenRecorderPlus.Core.Configs;
using System;
using System.IO;
using System.Threading.Tasks;

namespace ScreenRecorderPlus.Core.Record.Audio
{
    /// <summary>
    /// Records the default microphone to "Mic.wav", in the shared mix format when one is set.
    /// </summary>
    class WasapiCaptureProvider : IAudioProvider
    {
        private WaveFileWriter MicWriter { get; set; }
        private IWaveIn WaveIn { get; set; }
        /// <summary>
        /// 捕获完成标志
        /// </summary>
        public bool CaptureComplete { get; set; }
        /// <summary>Peak level (0 to 1) of each recorded buffer.</summary>
        public event Action<float> SoundWaveChanged;
        public WasapiCaptureProvider()
        {
            //创建录制对象
            WaveIn = new WaveInEvent();
            // Without a shared format this uses WaveFormat's default.
            WaveIn.WaveFormat = RecordingConfig.MixFormat == null ? new WaveFormat() : RecordingConfig.MixFormat;
            MicWriter = new WaveFileWriter(Path.Combine(RecordingConfig.CurrentSavePath, RecordingConfig.CurrentFileName + "Mic.wav"), WaveIn.WaveFormat);
            //指定录制时发生数据事件
            WaveIn.DataAvailable += (s, a) =>
            {
                // Buffers arriving while recording is paused are dropped, so the file has no
                // paused time in it.
                if (RecordingConfig.GetRecordStatus == RecordStatus.Recording) MicWriter.Write(a.Buffer, 0, a.BytesRecorded);
                SoundWaveChanged?.Invoke(LoopbackCaptureProvider.Peak(WaveIn.WaveFormat, a));

            };
            //指定录制结束时执行事件
            WaveIn.RecordingStopped += (s, a) =>
            {
                // The writer is closed before the flag is set, so a waiting mixer opens a
                // finished file.
                MicWriter.Dispose();
                CaptureComplete = true;
                WaveIn.Dispose();
                Dispose();
            };
        }
        /// <summary>
        /// 开始录制
        /// </summary>
        public void Start()
        {
            WaveIn.StartRecording();
        }
        /// <summary>
        /// 停止录制
        /// </summary>
        /// <returns></returns>
        public async Task Stop()
        {
            // Returns as soon as stop is requested; completion is only signalled through
            // CaptureComplete.
            WaveIn.StopRecording();
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            WaveIn.Dispose();
        }
    }
}
