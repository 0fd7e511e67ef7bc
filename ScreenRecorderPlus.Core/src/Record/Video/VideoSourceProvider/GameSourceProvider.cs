/*
 * Records all displays to a single file through ScreenRecorderLib. Start copies recording settings
 * from RecordingConfig into RecorderOptions: sources, H.264 encoder, volumes, audio devices, mouse
 * display, frame rate, and a quality derived from the chosen bit rate. It then creates the
 * recorder and begins writing to the current save path. Pause, Continue and Dispose forward to the
 * recorder and do nothing before Start, while Stop blocks until the recorder is idle.
 */
using AForge.Video;
using AForge.Video.FFMPEG;
using ScreenRecorderLib;
using ScreenRecorderPlus.Core;
using ScreenRecorderPlus.Core.Classes;
using ScreenRecorderPlus.Core.Configs;
using ScreenRecorderPlus.Core.Helpers;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;

namespace ScreenRecorderPlus.Core.Record.Video.VideoSourceProvider
{
    public class GameSourceProvider : IVideoSourceProvider
    {
        public Rectangle RecordRegion { get; set; }
        public IVideoSource VideoSource { get; set; }
        public VideoFileWriter VideoWriter { get;set; }

        private ScreenRecorderLib.Recorder _rec;
        /// <summary>
        /// Created once per provider, so anything Start does not assign keeps its value from an
        /// earlier Start on the same instance.
        /// </summary>
        public RecorderOptions RecorderOptions { get; } = RecorderOptions.Default;
        public void Continue()
        {
            _rec?.Resume();
        }

        public void Dispose()
        {
            _rec?.Dispose();
        }

        public void Pause()
        {
            _rec?.Pause();
        }

        public void Start()
        {
            RecorderOptions.SourceOptions.RecordingSources = GameRecordHelper.CreateRecordingSources();
            var x264 = new H264VideoEncoder
            {
                BitrateMode = H264BitrateControlMode.Quality,
                EncoderProfile = H264Profile.High,
            };
            // The encoder is put in the library's Quality bitrate mode, which pairs with the
            // Quality value mapped from SelectedBitRate below.
            RecorderOptions.VideoEncoderOptions.Encoder = x264;
            // Speaker and microphone volumes go to the recorder's output and input volumes, as
            // MixedAudioProvider applies them to the separate WAV files.
            RecorderOptions.AudioOptions.OutputVolume = (float)RecordingConfig.SpeakerVoice;
            RecorderOptions.AudioOptions.InputVolume = (float)RecordingConfig.MicphoneVoice;
            // Option 1 enables the output device, 2 the input device with output turned off, and 3
            // both; any other value leaves the audio settings as they were.
            switch (RecordingConfig.AudioOption)
            {
                case 1:
                    RecorderOptions.AudioOptions.IsAudioEnabled = true;
                    RecorderOptions.AudioOptions.AudioOutputDevice = "";
                    RecorderOptions.AudioOptions.IsOutputDeviceEnabled = true;
                    break;
                case 2:
                    RecorderOptions.AudioOptions.IsAudioEnabled = true;
                    RecorderOptions.AudioOptions.AudioInputDevice = "";
                    RecorderOptions.AudioOptions.IsInputDeviceEnabled = true;
                    RecorderOptions.AudioOptions.IsOutputDeviceEnabled = false;
                    break;
                case 3:
                    RecorderOptions.AudioOptions.IsAudioEnabled = true;
                    RecorderOptions.AudioOptions.AudioOutputDevice = "";
                    RecorderOptions.AudioOptions.AudioInputDevice = "";
                    RecorderOptions.AudioOptions.IsOutputDeviceEnabled = true;
                    RecorderOptions.AudioOptions.IsInputDeviceEnabled = true;
                    break;

                default:
                    break;
            }

            // Left and right clicks are marked in different colours; click detection follows
            // RecordMouseClickAndScroll, and the pointer follows RecordMouse.
            RecorderOptions.MouseOptions.MouseLeftClickDetectionColor = "#FF9421";
            RecorderOptions.MouseOptions.MouseRightClickDetectionColor = "#A372FF";
            RecorderOptions.MouseOptions.IsMouseClicksDetected = RecordingConfig.RecordMouseClickAndScroll;
            RecorderOptions.MouseOptions.IsMousePointerEnabled = RecordingConfig.RecordMouse;
            RecorderOptions.MouseOptions.MouseClickDetectionRadius = 20;
            RecorderOptions.MouseOptions.MouseClickDetectionDuration = 150;
            RecorderOptions.VideoEncoderOptions.Framerate = RecordingConfig.SelectedFPS;
            // Only the five listed bit rates map to a quality, from 100 for 44236800 down to 20
            // for 1536000; any other value keeps the previous Quality.
            switch (RecordingConfig.SelectedBitRate)
            {
                case 44236800:
                    RecorderOptions.VideoEncoderOptions.Quality = 100;
                    break;
                case 18432000:
                    RecorderOptions.VideoEncoderOptions.Quality = 80;
                    break;
                case 10368000:
                    RecorderOptions.VideoEncoderOptions.Quality = 60;
                    break;
                case 4608000:
                    RecorderOptions.VideoEncoderOptions.Quality = 40;
                    break;
                case 1536000:
                    RecorderOptions.VideoEncoderOptions.Quality = 20;
                    break;
            }
            RecorderOptions.VideoEncoderOptions.IsHardwareEncodingEnabled = true;
            RecorderOptions.VideoEncoderOptions.IsMp4FastStartEnabled = true;
            // The recorder is created only after all options are set, and the failure handler is
            // attached before Record, so an early failure is still traced.
            _rec = ScreenRecorderLib.Recorder.CreateRecorder(RecorderOptions);
            _rec.OnRecordingFailed += Rec_OnRecordingFailed;
            // The output goes to CurrentSavePath as CurrentFileName with CurrentExtension.
            _rec.Record(Path.Combine(RecordingConfig.CurrentSavePath, RecordingConfig.CurrentFileName + "." + RecordingConfig.CurrentExtension));
        }

        /// <summary>
        /// This is raised on the recorder's event thread, not back to the caller of Start, so an
        /// exception here would end the program: the failure is traced instead.
        /// </summary>
        private void Rec_OnRecordingFailed(object sender, RecordingFailedEventArgs e)
        {
            Trace.TraceError("Error:" + e.Error);
        }

        public void Stop()
        {
            _rec?.Stop();
            // ScreenRecorderLib finishes writing the file after Stop returns; the file is used
            // (joined, copied) as soon as this returns, so wait until the recorder is idle.
            while (_rec != null && _rec.Status != RecorderStatus.Idle)
                System.Threading.Thread.Sleep(50);
        }
    }
}
