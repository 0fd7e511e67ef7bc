using System.Collections.Generic;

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
        /// <summary>The edits of the video being edited; each editor window starts a new one.</summary>
        public static TransactionManager Instance { get; internal set; } = new TransactionManager();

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
}
