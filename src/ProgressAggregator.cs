using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Shares a progress between slices of equal weight: the progress reported is the mean of the slices.
    /// </summary>
    public sealed class ProgressAggregator
    {
        /// <summary>
        /// The progress that receives the mean, or <c>null</c>.
        /// </summary>
        private readonly IProgress progress;

        /// <summary>
        /// The slices created so far.
        /// </summary>
        private readonly List<SubProgress> slices = new List<SubProgress>();

        /// <summary>
        /// Creates an aggregator.
        /// </summary>
        /// <param name="progress">The progress that receives the mean of the slices; may be <c>null</c>.</param>
        public ProgressAggregator(IProgress progress)
        {
            this.progress = progress;
        }

        /// <summary>
        /// Creates one more slice.
        /// </summary>
        /// <returns>The progress of the slice.</returns>
        public IProgress CreateSubProgress()
        {
            var slice = new SubProgress(this);
            lock (this.slices)
            {
                this.slices.Add(slice);
            }

            return slice;
        }

        /// <summary>
        /// Creates several slices.
        /// </summary>
        /// <param name="count">The number of slices.</param>
        /// <returns>The progress of each slice.</returns>
        public IReadOnlyList<IProgress> CreateSubProgress(int count)
        {
            return Enumerable.Range(0, count).Select(_ => this.CreateSubProgress()).ToList();
        }

        private void OnReport(string operation)
        {
            decimal mean;
            lock (this.slices)
            {
                mean = this.slices.Sum(s => s.Value) / this.slices.Count;
            }

            this.progress?.Report(mean, operation);
        }

        /// <summary>
        /// One slice.
        /// </summary>
        private sealed class SubProgress : IProgress
        {
            private readonly ProgressAggregator aggregator;

            public SubProgress(ProgressAggregator aggregator)
            {
                this.aggregator = aggregator;
            }

            public decimal Value { get; private set; }

            public void Report(decimal? value, string operation)
            {
                if (value.HasValue)
                {
                    this.Value = value.Value;
                }

                this.aggregator.OnReport(operation);
            }
        }
    }
}
