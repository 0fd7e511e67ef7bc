/*
 * Builds the list of recording sources for ScreenRecorderLib, with one DisplayRecordingSource for
 * each display the recorder reports, so a game recording covers every attached display.
 */
using ScreenRecorderLib;
using System.Collections.Generic;
using System.Linq;

namespace ScreenRecorderPlus.Core.Helpers
{
    public static class GameRecordHelper
    {
        public static List<RecordingSourceBase> CreateRecordingSources()
        {
            var sourcesToRecord = new List<RecordingSourceBase>();
            // Output size, source rectangle and position are all set to null for each display.
            ScreenRecorderLib.Recorder.GetDisplays().ToList()
                .ForEach(d => sourcesToRecord.Add(
                    new DisplayRecordingSource(d.DeviceName)
                    {
                        OutputSize = null,
                        SourceRect = null,
                        Position = null
                    }));
            return sourcesToRecord;
        }
    }
}
