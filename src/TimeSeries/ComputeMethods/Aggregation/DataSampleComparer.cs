namespace FendaVia.Em2s.TimeSeries.ComputeMethods.Aggregation
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// A comparer that compares the values of given <see cref="DataSample{T}" />s.
    /// </summary>
    /// <typeparam name="T">The type of <see cref="DataSample{T}" />s.</typeparam>
    /// <exception cref="NotSupportedException">Thrown when a <see langword="null" /> or missing sample is compared.</exception>
    internal class DataSampleComparer<T> : IComparer<DataSample<T>>
    {
        /// <summary>
        /// The instance of this class.
        /// </summary>
        private static DataSampleComparer<T> instance;

        /// <summary>
        /// Gets the <see cref="DataSampleComparer{T}" /> instance.
        /// </summary>
        public static DataSampleComparer<T> Instance
        {
            // The instance is created on first use without a lock, so two threads racing here may
            // each build one; only one stays stored, and since the comparer holds no state either
            // copy compares the same way.
            get { return instance ?? (instance = new DataSampleComparer<T>()); }
        }

        #region IComparer<T> Members

        /// <summary>
        /// Compares the values of two <see cref="DataSample{T}" />s.
        /// </summary>
        /// <param name="x">
        /// The first sample to compare.
        /// </param>
        /// <param name="y">
        /// The second sample to compare.
        /// </param>
        /// <returns>
        /// A signed integer that indicates the relative values of <paramref name="x" />
        /// and <paramref name="y" />.
        /// </returns>
        /// <exception cref="NotSupportedException">Thrown if any of the specified samples are either null or missing.</exception>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            Justification = "The validation is done in the sorted list.")]
        public int Compare(DataSample<T> x, DataSample<T> y)
        {
            // Null and missing samples carry no comparable value, so they are refused outright
            // rather than being ordered first or last; callers must filter them out before
            // sorting.
            if (x == null || x.IsMissing || y == null || y.IsMissing)
            {
                throw new NotSupportedException("Null or missing samples are not supported by this comparer.");
            }

            // Ordering is by value alone, never by timestamp, so two samples with equal values
            // compare as 0 whatever their times.
            return TimeSeriesOperator<T>.Instance.Compare(x.Value, y.Value);
        }

        #endregion
    }
}
