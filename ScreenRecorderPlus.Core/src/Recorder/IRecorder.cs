/*
 * Declares the recorder contract: control calls, queries for status and elapsed time, and
 * parameterless events for each state change. It also defines enums for status, sound source and
 * video quality.
 */
using System;
using System.ComponentModel;

namespace ScreenRecorderPlus.Core.Recorder
{
    public interface IRecorder
    {
        void Start();
        void Stop();
        void Pause();
        void Continue();
        int GetRecorderTime();

        RecorderStatus GetRecorderStatus();
        event Action REC_Started;
        event Action REC_Paused;
        event Action REC_Stopped;
        event Action REC_Resumed;
    }
    public enum RecorderStatus
    {
        /// <summary>
        /// Description attributes attach display text to each status, and System.ComponentModel can
        /// read that text.
        /// </summary>
        [Description("录制中...")]
        Recording,
        [Description("暂停中...")]
        Pause,
        [Description("未录制,待机中...")]
        Standby
    }
    public enum RecorderSoundSource
    {
        None,
        Speaker,
        Mic,
        Speaker_Mic
    }
    /// <summary>
    /// The members are declared in order, so their underlying values run from 0 (Lowest) to 4
    /// (Highest).
    /// </summary>
    public enum RecorderVideoQuality
    {
        Lowest,
        Low,
        Medium,
        High,
        Highest
    }
}
