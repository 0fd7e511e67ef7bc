/*
 * Converts a live sample stream to 44.1 kHz stereo float through Media Foundation without reading
 * past the audio that has arrived. The caller reports arriving frames with SupplyInputFrames, and
 * Read releases only as many output samples as that input can yield, less a held-back margin.
 * CompleteInput then drains the rest into a tail buffer that Read serves, and BeginNextSegment
 * resets the counters once that tail is empty.
 */
using NAudio.MediaFoundation;
using NAudio.Wave;
using System;

namespace ScreenRecorderPlus.Core.Record.Audio {
   internal sealed class LiveAudioResampler : ISampleProvider, IDisposable {
      /// <summary>
      /// Output frames withheld while input is still arriving; at two channels this is 2048
      /// samples.
      /// </summary>
      const int LookaheadFrames = 1024;

      readonly MediaFoundationResampler resampler;
      readonly ISampleProvider samples;
      readonly int inputRate;
      long inputFrames;
      long outputSamples;
      float[] tail;
      int tailOffset;
      int tailCount;
      bool completed;

      internal LiveAudioResampler(ISampleProvider source) {
         if (source == null) throw new ArgumentNullException(nameof(source));
         inputRate = source.WaveFormat.SampleRate;
         if (inputRate <= 0) {
            throw new ArgumentException("The input sample rate must be positive.", nameof(source));
         }

         resampler = new MediaFoundationResampler(source.ToWaveProvider(),
                                                  WaveFormat.CreateIeeeFloatWaveFormat(44100, 2)) {
            ResamplerQuality = 60
         };
         samples = resampler.ToSampleProvider();
      }

      public WaveFormat WaveFormat => resampler.WaveFormat;

      internal bool HasInput => inputFrames > 0;

      internal bool IsCompleted => completed;

      internal void SupplyInputFrames(int count) {
         if (count < 0) throw new ArgumentOutOfRangeException(nameof(count));
         if (completed) {
            throw new InvalidOperationException("Start a new segment before supplying more audio.");
         }
         inputFrames += count;
      }

      public int Read(float[] buffer, int offset, int count) {
         if (buffer == null) throw new ArgumentNullException(nameof(buffer));
         if (offset < 0 || count < 0 || offset > buffer.Length - count) {
            throw new ArgumentOutOfRangeException(nameof(count));
         }

         int read;
         if (completed) {
            read = Math.Min(count, tailCount - tailOffset);
            if (read > 0) Array.Copy(tail, tailOffset, buffer, offset, read);
            tailOffset += read;
         } else {
            // E.g. 48 kHz input with 4800 frames supplied and nothing read: 4800*44100/48000 =
            // 4410 frames, times 2 = 8820 samples, minus 2048 leaves 6772 readable.
            long expected = inputFrames * 44100 / inputRate * 2 - outputSamples - LookaheadFrames * 2;
            if (expected <= 0 || count == 0) return 0;
            read = samples.Read(buffer, offset, (int)Math.Min(count, expected));
         }
         outputSamples += read;
         return read;
      }

      internal void CompleteInput() {
         if (completed) return;
         if (inputFrames == 0) {
            completed = true;
            tail = new float[0];
            return;
         }

         long expected = Math.Max(0, inputFrames * 44100 / inputRate * 2 - outputSamples);
         // Sized for the computed remainder plus 4096 samples of slack; tailCount keeps what the
         // resampler actually returned, and checked throws OverflowException if the size exceeds
         // int.
         tail = new float[checked((int)(expected + 4096))];
         tailCount = samples.Read(tail, 0, tail.Length);
         tailOffset = 0;
         completed = true;
      }

      internal void BeginNextSegment() {
         // Only allowed after CompleteInput, and only once Read has consumed every tail sample.
         if (!completed || tailOffset != tailCount) {
            throw new InvalidOperationException("Drain the previous audio segment before starting another.");
         }
         inputFrames = 0;
         outputSamples = 0;
         tail = null;
         tailOffset = tailCount = 0;
         completed = false;
      }

      public void Dispose() => resampler.Dispose();
   }
}
