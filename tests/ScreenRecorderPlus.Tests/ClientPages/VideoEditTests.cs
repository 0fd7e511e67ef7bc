using System.Collections.Generic;
using System.Linq;
using ScreenRecorderPlus.Client.ViewModels.VideoEditing;
using Xunit;

namespace ScreenRecorderPlus.Tests.ClientPages
{
    /// <summary>
    /// The editor's undo / redo stack and the interval match its "already deleted" checks rest on.
    /// (CutTransaction, DeleteTransaction and the kept-interval list live on the WPF timeline
    /// control, which does not run here.)
    /// </summary>
    public class VideoEditTests
    {
        private class Edit : ITransaction
        {
            private readonly List<string> timeline;
            private readonly string mark;
            public Edit(List<string> timeline, string mark) { this.timeline = timeline; this.mark = mark; }
            public void Execute() => timeline.Add(mark);
            public void Undo() => timeline.Remove(mark);
        }

        [Fact]
        public void UndoRedoReplayEditsAndANewEditDropsWhatWasUndone()
        {
            var manager = new TransactionManager();
            var timeline = new List<string>();
            manager.PushTransaction(new Edit(timeline, "cut 10s"));
            manager.PushTransaction(new Edit(timeline, "delete 0-10s"));
            Assert.Equal(new[] { "cut 10s", "delete 0-10s" }, timeline);

            manager.Undo();
            manager.Undo();
            manager.Undo(); // nothing left to undo
            Assert.Empty(timeline);

            manager.Redo();
            Assert.Equal(new[] { "cut 10s" }, timeline);

            manager.PushTransaction(new Edit(timeline, "cut 20s"));
            manager.Redo(); // the undone delete is gone
            Assert.Equal(new[] { "cut 10s", "cut 20s" }, timeline);
        }

        [Fact]
        public void APartBuiltAnewFromTheMarkersMatchesTheDeletedOne()
        {
            VideoDeleteIntervalRecord Part(double start, double end, double x0, double x1) => new VideoDeleteIntervalRecord
            {
                StartCutPosition = new VideoCutPositionRecord { CutValue = start, CutPosX = x0 },
                EndCutPosition = new VideoCutPositionRecord { CutValue = end, CutPosX = x1 },
            };
            var deleted = new List<VideoDeleteIntervalRecord> { Part(0, 10000, 0, 50) };

            Assert.NotNull(deleted.FirstOrDefault(p => p == Part(0, 10000, 0, 80))); // same times, window resized
            Assert.Null(deleted.FirstOrDefault(p => p == Part(10000, 20000, 50, 100)));
            Assert.Null(deleted.FirstOrDefault(p => p == null));
        }
    }
}
