using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents a query of the data samples next to an instant: by default the
    /// <see cref="DataSampleCount"/> data samples at or before <see cref="Time"/>, newest first;
    /// with <see cref="AfterTime"/>, the ones at or after it, oldest first.
    /// </summary>
    public sealed class InstantTimeSeriesQuery : TimeSeriesQueryBase
    {
        private int dataSampleCount = 1;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstantTimeSeriesQuery"/> class.
        /// </summary>
        /// <param name="time">The instant, in UTC and whole seconds.</param>
        public InstantTimeSeriesQuery(DateTime time)
        {
            ValidationHelper.IsUtcDateTime(time, nameof(time));
            ValidationHelper.HasNoMillisecond(time, nameof(time));

            Time = time;
        }

        /// <summary>
        /// Gets the instant.
        /// </summary>
        public DateTime Time { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the data samples at or after
        /// <see cref="Time"/> are queried instead of the ones at or before it.
        /// </summary>
        public bool AfterTime { get; set; }

        /// <summary>
        /// Gets or sets the largest number of data samples to return; 1 by default.
        /// </summary>
        public int DataSampleCount
        {
            get
            {
                return dataSampleCount;
            }

            set
            {
                ValidationHelper.IsGreaterThan(value, 0, nameof(value));

                dataSampleCount = value;
            }
        }
    }
}
