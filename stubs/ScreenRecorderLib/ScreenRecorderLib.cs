// Stand-in for ScreenRecorderLib (DXGI screen capture and H.264 encoder): the recorder keeps its
// status and raises its events; it captures and writes nothing. Only the members the program calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ScreenRecorderLib
{
    public enum RecorderStatus { Idle, Recording, Paused, Finishing }
    public enum H264BitrateControlMode { CBR, Quality, UnconstrainedVBR }
    public enum H264Profile { Baseline, Main, High }

    public class H264VideoEncoder
    {
        public H264BitrateControlMode BitrateMode { get; set; }
        public H264Profile EncoderProfile { get; set; }
    }

    public class ScreenSize { }
    public class ScreenRect { }
    public class ScreenPoint { }

    public abstract class RecordingSourceBase { }

    public class DisplayRecordingSource : RecordingSourceBase
    {
        public DisplayRecordingSource(string deviceName) { DeviceName = deviceName; }
        public string DeviceName { get; }
        public ScreenSize OutputSize { get; set; }
        public ScreenRect SourceRect { get; set; }
        public ScreenPoint Position { get; set; }
    }

    public class RecordableDisplay
    {
        public RecordableDisplay(string deviceName) { DeviceName = deviceName; }
        public string DeviceName { get; }
    }

    public class SourceOptions { public List<RecordingSourceBase> RecordingSources { get; set; } = new List<RecordingSourceBase>(); }

    public class VideoEncoderOptions
    {
        public H264VideoEncoder Encoder { get; set; } = new H264VideoEncoder();
        public int Framerate { get; set; } = 30;
        public int Quality { get; set; } = 70;
        public bool IsHardwareEncodingEnabled { get; set; } = true;
        public bool IsMp4FastStartEnabled { get; set; }
    }

    public class AudioOptions
    {
        public bool IsAudioEnabled { get; set; }
        public string AudioOutputDevice { get; set; }
        public string AudioInputDevice { get; set; }
        public bool IsOutputDeviceEnabled { get; set; } = true;
        public bool IsInputDeviceEnabled { get; set; }
        public float OutputVolume { get; set; } = 1;
        public float InputVolume { get; set; } = 1;
    }

    public class MouseOptions
    {
        public bool IsMousePointerEnabled { get; set; } = true;
        public bool IsMouseClicksDetected { get; set; }
        public string MouseLeftClickDetectionColor { get; set; }
        public string MouseRightClickDetectionColor { get; set; }
        public int MouseClickDetectionRadius { get; set; }
        public int MouseClickDetectionDuration { get; set; }
    }

    public class RecorderOptions
    {
        public static RecorderOptions Default => new RecorderOptions();
        public SourceOptions SourceOptions { get; set; } = new SourceOptions();
        public VideoEncoderOptions VideoEncoderOptions { get; set; } = new VideoEncoderOptions();
        public AudioOptions AudioOptions { get; set; } = new AudioOptions();
        public MouseOptions MouseOptions { get; set; } = new MouseOptions();
    }

    public class RecordingFailedEventArgs : EventArgs
    {
        public RecordingFailedEventArgs(string error) { Error = error; }
        public string Error { get; }
    }

    public class Recorder : IDisposable
    {
        private Recorder(RecorderOptions options) { Options = options; }
        public RecorderOptions Options { get; }
        public RecorderStatus Status { get; private set; } = RecorderStatus.Idle;
        public event EventHandler<RecordingFailedEventArgs> OnRecordingFailed;

        public static Recorder CreateRecorder(RecorderOptions options) => new Recorder(options);
        public static List<RecordableDisplay> GetDisplays() => Screen.AllScreens.Select(s => new RecordableDisplay(s.DeviceName)).ToList();

        public void Record(string path)
        {
            if (string.IsNullOrEmpty(path) || Options.SourceOptions.RecordingSources.Count == 0)
            {
                OnRecordingFailed?.Invoke(this, new RecordingFailedEventArgs("No output path or recording source."));
                return;
            }
            Status = RecorderStatus.Recording;
        }

        public void Pause() { if (Status == RecorderStatus.Recording) Status = RecorderStatus.Paused; }
        public void Resume() { if (Status == RecorderStatus.Paused) Status = RecorderStatus.Recording; }
        public void Stop() => Status = RecorderStatus.Idle;
        public void Dispose() => Stop();
    }
}
