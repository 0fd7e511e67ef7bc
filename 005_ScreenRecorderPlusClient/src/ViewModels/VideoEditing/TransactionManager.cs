using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ScreenRecorderPlus.Client.ViewModels.VideoEditing
{
    /// <summary>
    /// An edit of the timeline that can be undone and done again.
    /// </summary>
    public interface ITransaction
    {
        void Execute();
        void Undo();
    }

    /// <summary>
    /// Runs the editor's edits and keeps them for undo and redo. A new edit drops what was
    /// undone before it.
    /// </summary>
    public class TransactionManager
    {
        public static TransactionManager Instance { get; } = new TransactionManager();

        private readonly Stack<ITransaction> undoStack = new Stack<ITransaction>();
        private readonly Stack<ITransaction> redoStack = new Stack<ITransaction>();

        public void PushTransaction(ITransaction transaction)
        {
            transaction.Execute();
            undoStack.Push(transaction);
            redoStack.Clear();
        }

        public void Undo()
        {
            if (undoStack.Count == 0)
                return;
            var transaction = undoStack.Pop();
            transaction.Undo();
            redoStack.Push(transaction);
        }

        public void Redo()
        {
            if (redoStack.Count == 0)
                return;
            var transaction = redoStack.Pop();
            transaction.Execute();
            undoStack.Push(transaction);
        }
    }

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
    /// Marks the part between the markers around the thumb as deleted; a part already deleted is
    /// not added twice.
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
            added = deleteAreas != null && area != null && !deleteAreas.Cast<VideoDeleteIntervalRecord>().Any(p => p == area);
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
