using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents synchronized data samples.
    /// </summary>
    internal sealed class SynchronizedDataSamples
    {
        /// <summary>Time.</summary>
        private readonly DateTime time;

        /// <summary>Values.</summary>
        private readonly ReadOnlyCollection<ITimeSeriesDataSample> timeSeriesDataSample;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SynchronizedDataSamples"/> class using the provided
        /// values.
        /// </summary>
        /// <param name="time">Time.</param>
        /// <param name="timeSeriesDataSample">Values.</param>
        public SynchronizedDataSamples(
            DateTime time,
            IReadOnlyList<ITimeSeriesDataSample> timeSeriesDataSample)
        {
            // The time must be UTC with no millisecond part, so that samples from different series
            // line up on the same second.
            ValidationHelper.IsUtcDateTime(time, "time");
            ValidationHelper.HasNoMillisecond(time, "time");
            // Null entries are rejected, though the list itself is not checked for null by this
            // line.
            ValidationHelper.AllItemsAreNotNull(timeSeriesDataSample, "timeSeriesDataSample");

            this.time = time;
            // Wrapped read-only so callers of TimeSeriesDataSample cannot change the sample list.
            this.timeSeriesDataSample = timeSeriesDataSample.ToReadOnlyCollection();
        }

        /// <summary>Gets the time.</summary>
        public DateTime Time => this.time;

        /// <summary>Gets the values.</summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1819:PropertiesShouldNotReturnArrays")]
        public ReadOnlyCollection<ITimeSeriesDataSample> TimeSeriesDataSample => this.timeSeriesDataSample;
    }
}
