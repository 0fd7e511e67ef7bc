using GalaSoft.MvvmLight;

namespace ScreenRecorderPlus.Client.ViewModels.VideoEditing
{
    public enum VideoState
    {
        Play,
        Pause,
        Stop
    }

    /// <summary>
    /// A cut marker on the timeline: CutValue is the time in milliseconds (the slider's value),
    /// CutPosX its x position on the slider in pixels.
    /// </summary>
    public class VideoCutPositionRecord : ObservableObject
    {
        private double cutPosX;
        public double CutPosX
        {
            get { return cutPosX; }
            set { Set(ref cutPosX, value); }
        }

        private double cutValue;
        public double CutValue
        {
            get { return cutValue; }
            set { Set(ref cutValue, value); }
        }
    }

    /// <summary>
    /// The part between two neighbouring cut markers; in the delete list a part that is left out
    /// of the export. Two records are equal when they span the same times, so a part built anew
    /// from the markers finds the one already deleted.
    /// </summary>
    public class VideoDeleteIntervalRecord : ObservableObject
    {
        public VideoCutPositionRecord StartCutPosition { get; set; }
        public VideoCutPositionRecord EndCutPosition { get; set; }

        /// <summary>
        /// The width in pixels the timeline draws the part with, from StartCutPosition.CutPosX.
        /// </summary>
        public double CutIntervalWidth => EndCutPosition.CutPosX - StartCutPosition.CutPosX;

        /// <summary>
        /// Redraws the part after its markers' positions were recomputed.
        /// </summary>
        public void UpdateCutInterval()
        {
            RaisePropertyChanged(nameof(StartCutPosition));
            RaisePropertyChanged(nameof(CutIntervalWidth));
        }

        public static bool operator ==(VideoDeleteIntervalRecord a, VideoDeleteIntervalRecord b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (a is null || b is null)
                return false;
            return a.StartCutPosition?.CutValue == b.StartCutPosition?.CutValue
                && a.EndCutPosition?.CutValue == b.EndCutPosition?.CutValue;
        }

        public static bool operator !=(VideoDeleteIntervalRecord a, VideoDeleteIntervalRecord b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is VideoDeleteIntervalRecord other && this == other;
        }

        public override int GetHashCode()
        {
            return (StartCutPosition?.CutValue ?? 0).GetHashCode() ^ (EndCutPosition?.CutValue ?? 0).GetHashCode();
        }
    }

    /// <summary>
    /// The kept part the thumb is in, highlighted on the timeline.
    /// </summary>
    public class VideoRemainIntervalRecord : ObservableObject
    {
        public VideoCutPositionRecord StartRemainPosition { get; set; }
        public VideoCutPositionRecord EndRemainPosition { get; set; }

        public double RemainIntervalWidth => EndRemainPosition.CutPosX - StartRemainPosition.CutPosX;

        public void UpdateRemainInterval()
        {
            RaisePropertyChanged(nameof(StartRemainPosition));
            RaisePropertyChanged(nameof(RemainIntervalWidth));
        }
    }
}
