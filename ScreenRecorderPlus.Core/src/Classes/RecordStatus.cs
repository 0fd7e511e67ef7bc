namespace ScreenRecorderPlus.Core.Classes
{
    /// <summary>
    /// State of the recording, kept in RecordingConfig.GetRecordStatus and on the Recorder.
    /// </summary>
    public enum RecordStatus
    {
        Stopped,
        Recording,
        Paused,
        Ready
    }
}
