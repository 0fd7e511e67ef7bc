/*
 * Exercises the core recording pieces against real media made with ffmpeg: MixedAudioProvider
 * mixing the speaker and microphone WAVs, RecordingClock leaving paused time out, and Recorder
 * segments joined by CameraHelper.CombineVideo. UseSaveFolder points RecordingConfig at a fresh
 * temp folder with base name 12-00-00, from which the track, mix and segment file names follow.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NAudio.Wave;
using ScreenRecorderPlus.Core.Classes;
using ScreenRecorderPlus.Core.Configs;
using ScreenRecorderPlus.Core.Helpers;
using ScreenRecorderPlus.Core.Record;
using ScreenRecorderPlus.Core.Record.Audio;
using Xunit;

namespace ScreenRecorderPlus.Tests.Core
{
    [Collection("Core")]
    public class RecordingTests
    {
        /// <summary>A capture that has already written its file.</summary>
        private class FinishedCapture : IAudioProvider
        {
            /// <summary>
            /// Does nothing on Start and Stop, so the mix reads only the WAV files the test has
            /// written.
            /// </summary>
            public bool CaptureComplete { get; set; } = true;
            public void Start() { }
            public Task Stop() => Task.CompletedTask;
            public void Dispose() { }
        }

        private static string Wav(string dir, string name)
        {
            string path = Path.Combine(dir, name);
            // One second of a 440 Hz sine as 16-bit PCM; -y overwrites an existing file.
            Media.Run("ffmpeg", $"-v error -y -f lavfi -i sine=f=440:d=1 -c:a pcm_s16le \"{path}\"");
            return path;
        }

        /// <summary>
        /// Largest absolute sample over all channels, as a float in -1..1; only the samples Read
        /// actually returned are counted.
        /// </summary>
        private static float Peak(string path)
        {
            using var reader = new WaveFileReader(path);
            var samples = new float[reader.SampleCount * reader.WaveFormat.Channels];
            int read = reader.ToSampleProvider().Read(samples, 0, samples.Length);
            return samples.Take(read).Max(Math.Abs);
        }

        private static string UseSaveFolder()
        {
            string dir = Media.TempDir();
            RecordingConfig.SavePath = dir;
            RecordingConfig.SaveFileName = "12-00-00";
            return dir;
        }

        [Fact]
        public async Task SpeakerAndMicrophoneAreMixedAtTheirVolumesAndTheTracksRemoved()
        {
            string dir = UseSaveFolder();
            string speaker = Wav(dir, "12-00-00Speaker.wav"), mic = Wav(dir, "12-00-00Mic.wav");
            RecordingConfig.AudioAmptifyRate = 1;
            RecordingConfig.MicAmptifyRate = 3;

            await new MixedAudioProvider(new FinishedCapture(), new FinishedCapture()).Stop();

            // Two tones of amplitude 1/8 in phase: 1/8 * 1 + 1/8 * 3.
            Assert.InRange(Peak(Path.Combine(dir, "12-00-00.wav")), 0.48f, 0.52f);
            // The separate tracks are deleted once the mix is written.
            Assert.False(File.Exists(speaker));
            Assert.False(File.Exists(mic));
        }

        [Fact]
        public async Task ASpeakerTrackAloneIsRaisedThreeTimes()
        {
            string dir = UseSaveFolder();
            Wav(dir, "12-00-00Speaker.wav");
            RecordingConfig.AudioAmptifyRate = 1;

            await new MixedAudioProvider(new FinishedCapture()).Stop();

            // A lone 1/8-amplitude tone at rate 1 would peak near 0.125; about 0.375 shows it is
            // raised three times.
            Assert.InRange(Peak(Path.Combine(dir, "12-00-00.wav")), 0.36f, 0.39f);
        }

        [Fact]
        public void RecordingClockLeavesPausedTimeOut()
        {
            long now = 0;
            // The clock reads time from the lambda, so the test moves time by setting now.
            var clock = new RecordingClock(() => now, 1000);
            clock.Start();
            now = 1500;
            clock.Stop();
            now = 9000;
            // Started at 0 and stopped at 1500, the clock holds 1500 while stopped, even with now
            // at 9000.
            Assert.Equal(1500, clock.ElapsedMilliseconds);
            clock.Start();
            now = 9500;
            // Restarted at 9000, it adds 500 by 9500: 1500 + 500 = 2000.
            Assert.Equal(2000, clock.ElapsedMilliseconds);
        }

        [Fact]
        public async Task SegmentsOfARecordingAreListedAndJoined()
        {
            string dir = UseSaveFolder();
            RecordingConfig.RecordMode = 2; // audio only, without audio: no capture runs here
            RecordingConfig.AudioModel = 0;
            RecordingConfig.RecordFormat = "mp4";
            var recorder = new Recorder();
            recorder.Start();
            string first = recorder.CurrentFilePath;
            // About 200 ms recorded, then 1500 ms paused.
            Thread.Sleep(200);
            recorder.Pause();
            Assert.Equal(RecordStatus.Paused, RecordingConfig.GetRecordStatus);
            Thread.Sleep(1500);
            recorder.Continue();
            // Closes the first segment into ChanageVoiceList and moves recording to a file with _1
            // appended.
            recorder.ChangeSegment(); // what an audio device change does
            recorder.Stop();

            Assert.Equal(RecordStatus.Stopped, recorder.Status);
            Assert.Equal(Path.Combine(dir, "12-00-00.mp4"), first);
            Assert.Equal(Path.Combine(dir, "12-00-00_1.mp4"), recorder.CurrentFilePath);
            var segment = Assert.Single(recorder.ChanageVoiceList);
            Assert.Equal(first, segment.CurrentFilePath);
            // Holds 200 ms with slack but stays below the 1700 ms a counted pause would give.
            Assert.InRange(segment.RecordMillisecond, 150, 1200); // the pause is not counted

            // The files the captures write, then what the main window does on stop.
            Media.Clip(dir, "12-00-00.mp4", "red");
            Media.Clip(dir, "12-00-00_1.mp4", "blue");
            if (recorder.ChanneIsNoContains(recorder.CurrentFilePath))
                recorder.AddChnneItem(recorder.CurrentFilePath, recorder.RecordMillisencond - recorder.ChangeVoiceChanneTimes);
            string output = Path.Combine(dir, "12-00-02.mp4");
            Assert.True(await CameraHelper.CombineVideo(recorder.ChanageVoiceList, output));
            // Two one-second clips join to about two seconds.
            Assert.InRange(Media.Duration(output), 1.8, 2.3);
            // The first frame is red, so the first segment leads the join.
            Assert.True(Media.FirstFrameRed(output) > 200);
            recorder.Dispose();
        }
    }
}
