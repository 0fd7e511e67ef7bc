namespace ScreenRecorderPlus.Core.Record
{
    /// <summary>
    /// One finished segment of a recording that was split (the audio device changed while
    /// recording): its file and its length in milliseconds.
    /// </summary>
    public class RecorderChanneTimesModel
    {
        public string CurrentFilePath { get; set; }
        public long RecordMillisecond { get; set; }
    }
}
