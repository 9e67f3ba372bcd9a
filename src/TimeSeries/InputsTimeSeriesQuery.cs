using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents a query to get inputs.
    /// </summary>
    internal sealed class InputsTimeSeriesQuery
    {
        private readonly DateTime startTime;
        private readonly DateTime endTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="InputsTimeSeriesQuery"/> class.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <exception cref="ArgumentException"><paramref name="startTime"/> is not UTC.</exception>
        /// <exception cref="ArgumentException"><paramref name="startTime"/> has millisecond <see cref="DateTime.Millisecond"/> greater than zero.</exception>
        /// <exception cref="ArgumentException"><paramref name="endTime"/> is not UTC.</exception>
        /// <exception cref="ArgumentException"><paramref name="endTime"/> has millisecond <see cref="DateTime.Millisecond"/> greater than zero.</exception>
        public InputsTimeSeriesQuery(DateTime startTime, DateTime endTime)
        {
            // Both bounds must be UTC with whole seconds, or construction throws
            // ArgumentException.
            startTime.IsUtcDateTime(nameof(startTime));
            startTime.HasNoMillisecond(nameof(startTime));
            endTime.IsUtcDateTime(nameof(endTime));
            endTime.HasNoMillisecond(nameof(endTime));

            this.startTime = startTime;
            this.endTime = endTime;
            // Defaults to true; callers clear it to exclude an incomplete last period when nothing
            // else configures this.
            IncludeIncompleteLastPeriodIfNotConfigured = true;
        }

        /// <summary>
        /// Gets the start time.
        /// </summary>
        /// <value>The start time.</value>
        public DateTime StartTime => startTime;

        /// <summary>
        /// Gets the end time.
        /// </summary>
        /// <value>The end time.</value>
        public DateTime EndTime => endTime;

        /// <summary>
        /// Gets or sets a value indicating whether forcing to have inputs for incomplete periods.
        /// </summary>
        /// <value>
        /// <c>true</c> if forcing to have inputs for incomplete periods; otherwise, <c>false</c>.
        /// </value>
        public bool IncludeIncompleteLastPeriodIfNotConfigured { get; set; }
    }
}
