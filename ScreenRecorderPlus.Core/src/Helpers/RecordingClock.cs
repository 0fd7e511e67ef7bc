/*
 * Measures recording time that keeps accumulating across stop and resume, using a caller-supplied
 * tick source (Stopwatch by default) and converting ticks to milliseconds with the given
 * frequency. Every member locks one gate, so readers on other threads see the running flag and
 * counters together.
 */
using System;
using System.Diagnostics;

namespace ScreenRecorderPlus.Core.Helpers {
   internal sealed class RecordingClock {
      readonly object gate = new object();
      readonly Func<long> timestamp;
      readonly long frequency;
      /// <summary>
      /// segmentStart is the tick reading taken at the latest Start; segmentOffset is the total
      /// carried in from earlier segments.
      /// </summary>
      long segmentStart;
      long segmentOffset;
      long stoppedElapsed;
      bool running;

      internal RecordingClock() : this(Stopwatch.GetTimestamp, Stopwatch.Frequency) { }

      internal RecordingClock(Func<long> timestamp, long frequency) {
         if (timestamp == null) throw new ArgumentNullException(nameof(timestamp));
         if (frequency <= 0) throw new ArgumentOutOfRangeException(nameof(frequency));
         this.timestamp = timestamp;
         this.frequency = frequency;
      }

      internal long ElapsedMilliseconds {
         get {
            lock (gate) {
               // E.g. frequency 1000, offset 2000, start 100, now 600: 2000 + 600 - 100 = 2500
               // ticks, returned as 2500 ms.
               long ticks = running ? segmentOffset + timestamp() - segmentStart : stoppedElapsed;
               return (long)(ticks * 1000.0 / frequency);
            }
         }
      }

      internal void Start() {
         lock (gate) {
            if (running) return;
            segmentOffset = stoppedElapsed;
            segmentStart = timestamp();
            running = true;
         }
      }

      internal void Stop() {
         lock (gate) {
            if (!running) return;
            stoppedElapsed = segmentOffset + timestamp() - segmentStart;
            running = false;
         }
      }

      internal double GetMillisecondsAtQpc(long qpcPosition) {
         lock (gate) {
            // qpcPosition is divided by ten million, so it is read as 100-nanosecond units, while
            // segmentStart is in tick-source units.
            double qpcSeconds = qpcPosition / 10000000.0;
            double segmentSeconds = segmentStart / (double)frequency;
            return (qpcSeconds - segmentSeconds) * 1000.0 +
                   segmentOffset * 1000.0 / frequency;
         }
      }
   }
}
