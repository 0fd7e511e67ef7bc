// Stand-in for ScreenRecorderLib (DXGI screen capture and H.264 encoder): the recorder captures
// the screen with GDI and the sound with NAudio, and hands the encoding on to the ffmpeg program
// through the AForge stand-in's VideoFileWriter. Only the members the program calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AForge.Video;
using AForge.Video.FFMPEG;
using NAudio.CoreAudioApi;
using NAudio.Wave;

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

    /// <summary>
    /// Captures its displays with GDI (the AForge stand-in's ScreenCaptureStream) into a video
    /// that ffmpeg encodes (the AForge stand-in's VideoFileWriter), and the speaker (WASAPI
    /// loopback) and microphone with NAudio into wave files; Stop has ffmpeg mux them into the file.
    /// </summary>
    public class Recorder : IDisposable
    {
        private readonly object gate = new object();
        private readonly Stopwatch clock = new Stopwatch();
        private readonly List<Sound> sounds = new List<Sound>();
        private ScreenCaptureStream capture;
        private VideoFileWriter writer;
        private string path, videoPath;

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
                Fail("No output path or recording source.");
                return;
            }
            this.path = path;
            videoPath = path + ".video.mp4";
            // The displays' bounds on the desktop, as they are arranged there.
            Rectangle area = Options.SourceOptions.RecordingSources.OfType<DisplayRecordingSource>()
                .Select(source => Screen.AllScreens.First(s => s.DeviceName == source.DeviceName).Bounds)
                .Aggregate(Rectangle.Union);
            int framerate = Options.VideoEncoderOptions.Framerate;
            writer = new VideoFileWriter();
            try
            {
                // ffmpeg's encoder for MP4; Quality 100 gives a quarter bit a pixel a frame.
                writer.Open(videoPath, area.Width, area.Height, framerate, VideoCodec.Default,
                    (int)((long)area.Width * area.Height * framerate * Options.VideoEncoderOptions.Quality / 400));
            }
            catch (IOException e)
            {
                Fail(e.Message);
                return;
            }
            AudioOptions audio = Options.AudioOptions;
            if (audio.IsAudioEnabled && audio.IsOutputDeviceEnabled)
                sounds.Add(new Sound(this, new WasapiLoopbackCapture(), path + ".speaker.wav", audio.OutputVolume));
            if (audio.IsAudioEnabled && audio.IsInputDeviceEnabled)
                sounds.Add(new Sound(this, new WasapiCapture(), path + ".mic.wav", audio.InputVolume));
            capture = new ScreenCaptureStream(area, 1000 / framerate);
            capture.NewFrame += (s, e) =>
            {
                try
                {
                    writer.WriteVideoFrame(e.Frame, clock.Elapsed);
                }
                catch (IOException)
                {
                    // ffmpeg has ended: the frame is dropped, and Stop reports the failure.
                }
            };
            Status = RecorderStatus.Recording;
            clock.Start();
            sounds.ForEach(sound => sound.Capture.StartRecording());
            capture.Start();
        }

        public void Pause()
        {
            lock (gate)
            {
                if (Status != RecorderStatus.Recording) return;
                Status = RecorderStatus.Paused;
                clock.Stop();
                capture.Stop();
            }
        }

        public void Resume()
        {
            lock (gate)
            {
                if (Status != RecorderStatus.Paused) return;
                Status = RecorderStatus.Recording;
                clock.Start();
                capture.Start();
            }
        }

        /// <summary>Stops the captures; the file is finished on another thread, then Status is Idle.</summary>
        public void Stop()
        {
            lock (gate)
            {
                if (Status != RecorderStatus.Recording && Status != RecorderStatus.Paused) return;
                Status = RecorderStatus.Finishing;
                clock.Stop();
                capture.Stop();
                sounds.ForEach(sound => sound.Capture.StopRecording());
            }
            Task.Run(() =>
            {
                writer.Close();
                string inputs = $" -i \"{videoPath}\"", filters = "", mix = "";
                for (int i = 1; i <= sounds.Count; i++)
                {
                    Sound sound = sounds[i - 1];
                    sound.Stopped.Wait();
                    sound.Capture.Dispose();
                    inputs += $" -i \"{sound.FilePath}\"";
                    filters += $"[{i}:a]volume={sound.Volume.ToString(CultureInfo.InvariantCulture)}[a{i}];";
                    mix += $"[a{i}]";
                }
                string audioArguments = sounds.Count == 0 ? "" : $" -filter_complex \"{filters}{mix}amix=inputs={sounds.Count}:duration=longest:normalize=0[a]\" -map 0:v -map \"[a]\" -c:a aac";
                string fastStart = Options.VideoEncoderOptions.IsMp4FastStartEnabled ? " -movflags +faststart" : "";
                int exitCode;
                using (Process ffmpeg = Process.Start(new ProcessStartInfo(VideoFileWriter.FFmpegPath,
                    $"-y -hide_banner -loglevel error{inputs}{audioArguments} -c:v copy{fastStart} \"{path}\"") { UseShellExecute = false, CreateNoWindow = true }))
                {
                    ffmpeg.WaitForExit();
                    exitCode = ffmpeg.ExitCode;
                }
                File.Delete(videoPath);
                sounds.ForEach(sound => File.Delete(sound.FilePath));
                sounds.Clear();
                if (exitCode == 0)
                    Status = RecorderStatus.Idle;
                else
                    Fail($"ffmpeg could not finish {path} (exit code {exitCode}).");
            });
        }

        public void Dispose() => Stop();

        /// <summary>Idle again; the failure is raised on another thread than the caller's.</summary>
        private void Fail(string error)
        {
            Status = RecorderStatus.Idle;
            Task.Run(() => OnRecordingFailed?.Invoke(this, new RecordingFailedEventArgs(error)));
        }

        /// <summary>A sound capture written to a wave file while the recorder is recording.</summary>
        private class Sound
        {
            public Sound(Recorder recorder, WasapiCapture capture, string filePath, float volume)
            {
                Capture = capture;
                FilePath = filePath;
                Volume = volume;
                var file = new WaveFileWriter(filePath, capture.WaveFormat);
                capture.DataAvailable += (s, e) =>
                {
                    if (recorder.Status == RecorderStatus.Recording) file.Write(e.Buffer, 0, e.BytesRecorded);
                };
                capture.RecordingStopped += (s, e) =>
                {
                    file.Dispose();
                    Stopped.Set();
                };
            }

            public WasapiCapture Capture { get; }
            public string FilePath { get; }
            public float Volume { get; }
            public ManualResetEventSlim Stopped { get; } = new ManualResetEventSlim();
        }
    }
}
