using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Selects the status records of the data samples of a time series to delete: those in an interval of time.
    /// </summary>
    public sealed class DataSamplesStatusRecordsDeletionCriteria
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataSamplesStatusRecordsDeletionCriteria"/> class.
        /// </summary>
        /// <param name="fromTime">The start of the interval, included, or <see langword="null"/> for no start.</param>
        /// <param name="toTime">The end of the interval, included, or <see langword="null"/> for no end.</param>
        public DataSamplesStatusRecordsDeletionCriteria(DateTime? fromTime = null, DateTime? toTime = null)
        {
            ValidationHelper.IsUtcDateTime(fromTime, nameof(fromTime));
            ValidationHelper.HasNoMillisecond(fromTime, nameof(fromTime));
            ValidationHelper.IsUtcDateTime(toTime, nameof(toTime));
            ValidationHelper.HasNoMillisecond(toTime, nameof(toTime));

            IntervalTime = new IntervalTime(fromTime, toTime);
        }

        /// <summary>
        /// Gets the interval of the data samples whose status records are deleted.
        /// </summary>
        public IntervalTime IntervalTime { get; }
    }
}
