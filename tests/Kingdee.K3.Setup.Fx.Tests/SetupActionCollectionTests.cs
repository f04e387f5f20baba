/*
 * Checks that SetupActionCollection weights each action's progress by its wrapper's weight, and
 * that it raises a From>To event only when its cursor actually moves. A small ISetupTask counts
 * its Start and Cancel calls, so the test can see which action each collection call reached.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Kingdee.K3.Setup.Fx.Tests
{
    public class SetupActionCollectionTests
    {
        private class Task : ISetupTask
        {
            public string TaskName { get; set; }

            public int Progress { get; private set; }

            public int Started { get; private set; }

            public int Cancelled { get; private set; }

            public event EventHandler<ProgressEventArgs> ProgressChanged;

            public void Report(int progress)
            {
                Progress = progress;
                // The event is raised without a null check, so Report needs a subscriber; the test
                // calls it only after both wrappers have been appended.
                ProgressChanged(this, new ProgressEventArgs(progress, "step"));
            }

            public void Start()
            {
                Started++;
            }

            public void Cancel()
            {
                Cancelled++;
            }
        }

        [Fact]
        public void ProgressIsWeightedAndTheCursorMoves()
        {
            Task first = new Task(), second = new Task();
            var steps = new SetupActionCollection<Task>();
            steps.Append(new SetupActionWrapper<Task>(first, 30));
            steps.Append(new SetupActionWrapper<Task>(second, 70));
            var reported = new List<int>();
            var moves = new List<string>();
            steps.ProgressChanged += (sender, e) => reported.Add(e.Progress);
            steps.ActionChanged += (sender, e) => moves.Add(e.From + ">" + e.To);

            first.Report(100);
            second.Report(50);
            // first at 100% of weight 30 gives 30; second at 50% of weight 70 adds 35, for 65.
            Assert.Equal(new[] { 30, 65 }, reported);

            // Start reaches only the current action. GoPrevious at index 0 and GoNext at the last
            // index do not move the cursor and raise no event, while GoFirst and GoLast do.
            steps.Start();
            steps.GoPrevious();
            steps.GoNext();
            Assert.True(steps.IsLast);
            Assert.Null(steps.Next);
            steps.GoNext();
            steps.Start();
            steps.GoFirst();
            steps.GoLast();
            steps.Cancel();
            steps.Cancel();

            Assert.Equal(new[] { "0>1", "1>0", "0>1" }, moves);
            Assert.Equal(1, first.Started);
            Assert.Equal(1, second.Started);
            Assert.Equal(0, first.Cancelled);
            // second was current when Cancel was called twice, but it records only one call, and
            // first was never cancelled.
            Assert.Equal(1, second.Cancelled);

            var empty = new SetupActionCollection<Task>();
            // An empty collection accepts Start, but GoFirst throws ArgumentException.
            empty.Start();
            Assert.Throws<ArgumentException>(() => empty.GoFirst());
        }
    }
}
