using System.Collections;
using System.Linq;
using System.Windows;

namespace ScreenRecorderPlus.Client.ViewModels.VideoEditing
{
    /// <summary>
    /// Puts a cut marker where the thumb is; a second cut at the same time adds nothing.
    /// </summary>
    public class CutTransaction : ITransaction
    {
        private readonly IList cutPoints;
        private readonly VideoCutPositionRecord record;
        private bool added;

        public CutTransaction(OverrideSlider slider, Point cutPoint, double cutValue, VideoDeleteIntervalRecord cutPointArea)
        {
            cutPoints = slider.VideoCutPointCollection as IList;
            record = new VideoCutPositionRecord { CutPosX = cutPoint.X, CutValue = cutValue };
        }

        public void Execute()
        {
            added = cutPoints != null && !cutPoints.Cast<VideoCutPositionRecord>().Any(p => p.CutValue == record.CutValue);
            if (added)
                cutPoints.Add(record);
        }

        public void Undo()
        {
            if (added)
                cutPoints.Remove(record);
        }
    }

    /// <summary>
    /// Marks the part between the markers around the thumb as deleted. A part that overlaps one
    /// already deleted (the same part, or one cut out of it later) is not added, so the deleted
    /// parts never overlap, which the export's kept-interval list needs.
    /// </summary>
    public class DeleteTransaction : ITransaction
    {
        private readonly IList deleteAreas;
        private readonly VideoDeleteIntervalRecord area;
        private bool added;

        public DeleteTransaction(OverrideSlider slider, Point cutPoint, double cutValue, VideoDeleteIntervalRecord cutPointArea)
        {
            deleteAreas = slider.VideoDeleteAreaCollection as IList;
            area = cutPointArea;
        }

        public void Execute()
        {
            added = deleteAreas != null && area != null && !deleteAreas.Cast<VideoDeleteIntervalRecord>().Any(p =>
                p.StartCutPosition.CutValue < area.EndCutPosition.CutValue && area.StartCutPosition.CutValue < p.EndCutPosition.CutValue);
            if (added)
                deleteAreas.Add(area);
        }

        public void Undo()
        {
            if (added)
                deleteAreas.Remove(area);
        }
    }
}
