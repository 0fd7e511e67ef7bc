namespace ScreenRecorderPlus.Client.Classes
{
    /// <summary>
    /// Messenger message sent when the chosen record format changes.
    /// </summary>
    public class VideoFormatChangedEventClass
    {
    }
}
