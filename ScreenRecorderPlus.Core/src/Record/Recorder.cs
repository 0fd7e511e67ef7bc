using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NAudio.CoreAudioApi;
using ScreenRecorderPlus.Core.Classes;
using ScreenRecorderPlus.Core.Configs;
using ScreenRecorderPlus.Core.Helpers;
using ScreenRecorderPlus.Core.Record.Audio;
using ScreenRecorderPlus.Core.Record.Video.VideoSourceProvider;
using ScreenRecorderPlus.Core.Utils;

namespace ScreenRecorderPlus.Core.Record
{
    /// <summary>
    /// The program's recorder. It records by RecordingConfig: the video source of the record mode
    /// (full screen, region, camera; none for audio only) and the speaker and/or microphone
    /// capture of the audio mode, then joins them with ffmpeg into SavePath\SaveFileName.RecordFormat.
    /// When an audio device changes while recording, the file so far is finished as a segment
    /// (ChanageVoiceList) and recording goes on in a new file.
    /// </summary>
    public class Recorder : IDisposable
    {
        private readonly RecordingClock clock = new RecordingClock();
        private readonly object gate = new object();
        private IVideoSourceProvider videoProvider;
        private MixedAudioProvider audioProvider;
        private MMDeviceEnumerator deviceEnumerator;
        private NotificationClientImplementation notificationClient;
        private string firstFileName;
        private DateTime pausedAt;
        private RecordStatus status = RecordStatus.Ready;

        public RecordStatus Status
        {
            get { return status; }
            private set { status = value; RecordingConfig.GetRecordStatus = value; }
        }
        /// <summary>Recorded time; paused time is left out.</summary>
        public long RecordMillisencond => clock.ElapsedMilliseconds;
        /// <summary>The file of the segment being recorded.</summary>
        public string CurrentFilePath { get; private set; }
        /// <summary>The finished segments, in order.</summary>
        public List<RecorderChanneTimesModel> ChanageVoiceList { get; } = new List<RecorderChanneTimesModel>();
        /// <summary>RecordMillisencond at which the current segment began.</summary>
        public long ChangeVoiceChanneTimes { get; set; }
        public long SendPreviousMill { get; set; }
        public event Action<float> AudioSoundWaveChanged;
        public event Action<float> MicSoundWaveChanged;

        public void Start()
        {
            firstFileName = RecordingConfig.SaveFileName;
            Status = RecordStatus.Recording;
            // Captures made on the UI thread report their end through it; made and stopped on the
            // thread pool, they do not wait for it.
            Task.Run(StartSegment).GetAwaiter().GetResult();
            clock.Start();
            if (audioProvider != null)
            {
                notificationClient = new NotificationClientImplementation();
                // A new default speaker or microphone that is being captured starts a new segment.
                notificationClient.DevicesChanged += (flow, deviceId) =>
                {
                    if ((flow == DataFlow.Render && RecordingConfig.AudioModel != 2) || (flow == DataFlow.Capture && RecordingConfig.AudioModel >= 2))
                        Task.Run(ChangeSegment);
                };
                deviceEnumerator = new MMDeviceEnumerator();
                deviceEnumerator.RegisterEndpointNotificationCallback(notificationClient);
            }
        }

        public void Pause()
        {
            lock (gate)
            {
                if (Status != RecordStatus.Recording) return;
                clock.Stop();
                pausedAt = DateTime.Now;
                Status = RecordStatus.Paused;
                videoProvider?.Pause();
            }
        }

        public void Continue()
        {
            lock (gate)
            {
                if (Status != RecordStatus.Paused) return;
                RecordingConfig.ParseSpan += DateTime.Now - pausedAt;
                videoProvider?.Continue();
                clock.Start();
                Status = RecordStatus.Recording;
            }
        }

        public void Stop()
        {
            lock (gate)
            {
                if (Status == RecordStatus.Stopped) return;
                clock.Stop();
                Status = RecordStatus.Stopped;
                StopListening();
                FinishSegment();
            }
        }

        public void Dispose()
        {
            StopListening();
            videoProvider?.Dispose();
            audioProvider?.Dispose();
        }

        public bool ChanneIsNoContains(string filePath)
        {
            return !ChanageVoiceList.Any(x => x.CurrentFilePath == filePath);
        }

        public void AddChnneItem(string filePath, long recordMillisecond)
        {
            ChanageVoiceList.Add(new RecorderChanneTimesModel { CurrentFilePath = filePath, RecordMillisecond = recordMillisecond });
        }

        /// <summary>
        /// Finishes the current file as a segment and goes on in the next one, named after the
        /// first with the segment number ("14-05-09_1").
        /// </summary>
        internal void ChangeSegment()
        {
            lock (gate)
            {
                if (Status != RecordStatus.Recording) return;
                long now = RecordMillisencond;
                FinishSegment();
                AddChnneItem(CurrentFilePath, now - ChangeVoiceChanneTimes);
                ChangeVoiceChanneTimes = RecordMillisencond;
                RecordingConfig.SaveFileName = firstFileName + "_" + ChanageVoiceList.Count;
                Task.Run(StartSegment).GetAwaiter().GetResult();
            }
        }

        private void StartSegment()
        {
            CurrentFilePath = Path.Combine(RecordingConfig.SavePath, RecordingConfig.SaveFileName + "." + RecordingConfig.RecordFormat);
            videoProvider = CreateVideoProvider();
            // ScreenRecorderLib records the sound itself.
            audioProvider = videoProvider is GameSourceProvider ? null : CreateAudioProvider();
            audioProvider?.Start();
            videoProvider?.Start();
        }

        private IVideoSourceProvider CreateVideoProvider()
        {
            switch (RecordingConfig.RecordMode)
            {
                case 0:
                    // ScreenRecorderLib needs DXGI (off in compatible mode) and writes MP4 only.
                    return !RecordingConfig.IsCompatibleMode && RecordingConfig.RecordFormat == "mp4" ? new GameSourceProvider() : (IVideoSourceProvider)new FullScreenSourceProvider();
                case 1:
                    return new RegionSourceProvider(RecordingConfig.RecordRect);
                case 3:
                    return new CameraSourceProvider(CameraHelper.GetCameraDevice());
                default:
                    return null;
            }
        }

        private MixedAudioProvider CreateAudioProvider()
        {
            var providers = new List<IAudioProvider>();
            // The speaker capture is made first: the microphone capture takes its format.
            if (RecordingConfig.AudioModel == 1 || RecordingConfig.AudioModel == 3)
            {
                var speaker = new LoopbackCaptureProvider();
                speaker.SoundWaveChanged += level => AudioSoundWaveChanged?.Invoke(level);
                providers.Add(speaker);
            }
            if (RecordingConfig.AudioModel == 2 || RecordingConfig.AudioModel == 3)
            {
                var mic = new WasapiCaptureProvider();
                mic.SoundWaveChanged += level => MicSoundWaveChanged?.Invoke(level);
                providers.Add(mic);
            }
            return providers.Count > 0 ? new MixedAudioProvider(providers.ToArray()) : null;
        }

        /// <summary>
        /// Stops the captures and joins "&lt;name&gt;Screen.mp4" and "&lt;name&gt;.wav" into the
        /// segment's file; the parts are removed once it is written.
        /// </summary>
        private void FinishSegment()
        {
            var video = videoProvider;
            var audio = audioProvider;
            videoProvider = null;
            audioProvider = null;
            Task.Run(() =>
            {
                video?.Stop();
                audio?.Stop().Wait();
            }).GetAwaiter().GetResult();
            video?.Dispose();
            audio?.Dispose();
            if (video is GameSourceProvider)
                return;
            RecordingConfig.RecordTime = TimeSpan.FromMilliseconds(RecordMillisencond - ChangeVoiceChanneTimes);
            string parts = Path.Combine(RecordingConfig.SavePath, RecordingConfig.SaveFileName);
            var inputs = new[] { parts + "Screen.mp4", parts + ".wav" }.Where(File.Exists).ToArray();
            if (inputs.Length > 0 && FFmpegUtil.Compound(CurrentFilePath, inputs))
            {
                foreach (var input in inputs)
                    File.Delete(input);
            }
        }

        private void StopListening()
        {
            if (deviceEnumerator == null) return;
            deviceEnumerator.UnregisterEndpointNotificationCallback(notificationClient);
            deviceEnumerator.Dispose();
            deviceEnumerator = null;
        }
    }
}
