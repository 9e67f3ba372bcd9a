using System.Collections.Concurrent;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Tests.Scheduling
{
    /// <summary>
    /// A workflow that records the start of each run and how many runs overlap, running for the
    /// time given whatever the cancellation.
    /// </summary>
    public sealed class RecordingWorkflow(TimeSpan duration = default) : ITaskWorkflow
    {
        private int running;

        public ConcurrentQueue<DateTime> Starts { get; } = new();

        public int Running => running;

        public int MaxRunning { get; private set; }

        public void Execute(ITaskExecutionContext context)
        {
            int now = Interlocked.Increment(ref running);
            MaxRunning = Math.Max(MaxRunning, now);
            Starts.Enqueue(DateTime.UtcNow);
            Thread.Sleep(duration);
            Interlocked.Decrement(ref running);
        }
    }
}
