using ScreenRecorderPlus.Client.Views.Tools;

namespace ScreenRecorderPlus.Client.Classes
{
    /// <summary>
    /// Holds the one instance of each long-lived window, and the A/B group name and payment source
    /// that the analytics calls carry.
    /// </summary>
    public class ViewSingletonProvider
    {
        public static ViewSingletonProvider GetInstance { get; } = new ViewSingletonProvider();

        public MainWindow Main { get; set; }
        public FloatingWindow Floating { get; set; }
        public ProgressWindow Progress { get; set; }
        public RegionPickerWindow RegionPicker { get; set; }
        public DrawingBoard DrawingBoard { get; set; }
        public CameraShowWindow CameraShow { get; set; }

        /// <summary>
        /// The time-limited test group ("a", "b" or ""), set by App at the start.
        /// </summary>
        public string GroupName { get; set; } = "";

        /// <summary>
        /// Where the purchase that is reported next was started.
        /// </summary>
        public string SourcePayment { get; set; }
    }
}
