using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;

namespace ScreenRecorderPlus.Client.Views.Tools
{
    /// <summary>
    /// Undo stack of the drawing board's ink edits. Each entry carries the editing operation count
    /// it belongs to; Undo reverts all the latest entries of one count, so a whole stroke or a
    /// whole drag is undone at once.
    /// </summary>
    public class CommandStack
    {
        private readonly Stack<CommandItem> _undoStack = new Stack<CommandItem>();

        public CommandStack(StrokeCollection strokes)
        {
            StrokeCollection = strokes;
        }

        public StrokeCollection StrokeCollection { get; private set; }

        /// <summary>
        /// True while an entry is being undone: the changes it makes are not recorded again.
        /// </summary>
        public bool IsUndoing { get; private set; }

        public void Enqueue(CommandItem item)
        {
            if (!IsUndoing)
            {
                _undoStack.Push(item);
            }
        }

        public void Undo()
        {
            if (_undoStack.Count == 0)
            {
                return;
            }
            int count = _undoStack.Peek().EditingOperationCount;
            IsUndoing = true;
            try
            {
                while (_undoStack.Count > 0 && _undoStack.Peek().EditingOperationCount == count)
                {
                    _undoStack.Pop().Undo();
                }
            }
            finally
            {
                IsUndoing = false;
            }
        }
    }

    public abstract class CommandItem
    {
        protected CommandItem(CommandStack commandStack, int editingOperationCount)
        {
            CommandStack = commandStack;
            EditingOperationCount = editingOperationCount;
        }

        public CommandStack CommandStack { get; private set; }
        public int EditingOperationCount { get; private set; }

        public abstract void Undo();
    }

    /// <summary>
    /// Strokes drawn or erased: undoing takes the added ones out and puts the removed ones back.
    /// </summary>
    public class StrokesAddedOrRemovedCI : CommandItem
    {
        private readonly StrokeCollection _added;
        private readonly StrokeCollection _removed;

        public StrokesAddedOrRemovedCI(CommandStack commandStack, InkCanvasEditingMode editingMode, StrokeCollection added, StrokeCollection removed, int editingOperationCount)
            : base(commandStack, editingOperationCount)
        {
            EditingMode = editingMode;
            _added = added;
            _removed = removed;
        }

        public InkCanvasEditingMode EditingMode { get; private set; }

        public override void Undo()
        {
            CommandStack.StrokeCollection.Remove(_added);
            CommandStack.StrokeCollection.Add(_removed);
        }
    }

    /// <summary>
    /// Selected strokes moved or resized: undoing maps them from the new rectangle back to the old.
    /// </summary>
    public class SelectionMovedOrResizedCI : CommandItem
    {
        private readonly StrokeCollection _selection;
        private readonly Rect _newRect;
        private readonly Rect _oldRect;

        public SelectionMovedOrResizedCI(CommandStack commandStack, StrokeCollection selection, Rect newRect, Rect oldRect, int editingOperationCount)
            : base(commandStack, editingOperationCount)
        {
            _selection = selection;
            _newRect = newRect;
            _oldRect = oldRect;
        }

        public override void Undo()
        {
            if (_newRect.Width == 0 || _newRect.Height == 0)
            {
                return;
            }
            var m = new Matrix();
            m.Translate(-_newRect.X, -_newRect.Y);
            m.Scale(_oldRect.Width / _newRect.Width, _oldRect.Height / _newRect.Height);
            m.Translate(_oldRect.X, _oldRect.Y);
            _selection.Transform(m, false);
        }
    }
}
