using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Em2s
{
    /// <summary>
    /// A task scheduler that runs its tasks on the thread pool, at most a given number of them at
    /// once; the other tasks wait in a queue, in the order they were queued.
    /// </summary>
    public sealed class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        /// <summary>
        /// Whether the current thread is running tasks of a scheduler of this type.
        /// </summary>
        [ThreadStatic]
        private static bool currentThreadIsProcessingItems;

        /// <summary>
        /// The tasks waiting to run; also the lock of the scheduler's state.
        /// </summary>
        private readonly LinkedList<Task> tasks = new LinkedList<Task>();

        /// <summary>
        /// The greatest number of tasks running at once.
        /// </summary>
        private readonly int maxDegreeOfParallelism;

        /// <summary>
        /// The number of thread-pool work items currently running the queued tasks.
        /// </summary>
        private int delegatesQueuedOrRunning;

        /// <summary>
        /// Initializes a new instance of the <see cref="LimitedConcurrencyLevelTaskScheduler"/> class.
        /// </summary>
        /// <param name="maxDegreeOfParallelism">The greatest number of tasks running at once.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="maxDegreeOfParallelism"/> is less than 1.</exception>
        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
        {
            ValidationHelper.IsGreaterThan(maxDegreeOfParallelism, 0, nameof(maxDegreeOfParallelism));

            this.maxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        /// <summary>
        /// Gets the greatest number of tasks running at once.
        /// </summary>
        public override int MaximumConcurrencyLevel => this.maxDegreeOfParallelism;

        /// <summary>
        /// Queues a task, and starts a thread-pool work item for it when fewer than the allowed
        /// number are running.
        /// </summary>
        /// <param name="task">The task.</param>
        protected override void QueueTask(Task task)
        {
            lock (this.tasks)
            {
                this.tasks.AddLast(task);
                if (this.delegatesQueuedOrRunning < this.maxDegreeOfParallelism)
                {
                    ++this.delegatesQueuedOrRunning;
                    this.NotifyThreadPoolOfPendingWork();
                }
            }
        }

        /// <summary>
        /// Runs a task on the current thread when that thread is already running tasks of this
        /// scheduler, so the limit still holds.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="taskWasPreviouslyQueued">Whether the task was queued to this scheduler.</param>
        /// <returns><see langword="true"/> when the task ran.</returns>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            if (!currentThreadIsProcessingItems)
            {
                return false;
            }

            if (taskWasPreviouslyQueued && !this.TryDequeue(task))
            {
                return false;
            }

            return this.TryExecuteTask(task);
        }

        /// <summary>
        /// Removes a task from the queue, when it has not started yet.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <returns><see langword="true"/> when the task was removed.</returns>
        protected override bool TryDequeue(Task task)
        {
            lock (this.tasks)
            {
                return this.tasks.Remove(task);
            }
        }

        /// <summary>
        /// Gets the tasks waiting to run, for debuggers.
        /// </summary>
        /// <returns>The waiting tasks.</returns>
        protected override IEnumerable<Task> GetScheduledTasks()
        {
            bool lockTaken = false;
            try
            {
                Monitor.TryEnter(this.tasks, ref lockTaken);
                if (lockTaken)
                {
                    return this.tasks.ToArray();
                }

                throw new NotSupportedException();
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.tasks);
                }
            }
        }

        /// <summary>
        /// Starts a thread-pool work item that runs queued tasks until the queue is empty.
        /// </summary>
        private void NotifyThreadPoolOfPendingWork()
        {
            ThreadPool.UnsafeQueueUserWorkItem(
                _ =>
                {
                    currentThreadIsProcessingItems = true;
                    try
                    {
                        while (true)
                        {
                            Task item;
                            lock (this.tasks)
                            {
                                if (this.tasks.Count == 0)
                                {
                                    --this.delegatesQueuedOrRunning;
                                    break;
                                }

                                item = this.tasks.First.Value;
                                this.tasks.RemoveFirst();
                            }

                            this.TryExecuteTask(item);
                        }
                    }
                    finally
                    {
                        currentThreadIsProcessingItems = false;
                    }
                },
                null);
        }
    }
}
