/*
 * Extends NAudio's WaveInEventArgs so a captured buffer travels with a device position, a QPC
 * position, a discontinuity flag and a flag marking the timestamp as estimated, all set once in
 * the constructor.
 */
using NAudio.Wave;
using System;

namespace ScreenRecorderPlus.Core.Record.Audio {
   internal sealed class AudioPacketEventArgs : WaveInEventArgs {
      internal AudioPacketEventArgs(byte[] buffer, int bytesRecorded, long devicePosition, long qpcPosition,
                                    bool discontinuity, bool timestampEstimated)
         : base(buffer, bytesRecorded) {
         if (buffer == null) throw new ArgumentNullException(nameof(buffer));
         // Rejects byte counts outside 0..buffer.Length; these checks run after the base
         // constructor has already received the buffer.
         if (bytesRecorded < 0 || bytesRecorded > buffer.Length) {
            throw new ArgumentOutOfRangeException(nameof(bytesRecorded));
         }
         DevicePosition = devicePosition;
         QpcPosition = qpcPosition;
         Discontinuity = discontinuity;
         TimestampEstimated = timestampEstimated;
      }

      internal long DevicePosition { get; }

      internal long QpcPosition { get; }

      internal bool Discontinuity { get; }

      internal bool TimestampEstimated { get; }
   }
}
