using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents a periodic time calendar in UTC: periods of a fixed duration, counted from
    /// <see cref="DateTime.MinValue"/> and shifted by an offset.
    /// </summary>
    public sealed class UtcStandardTimePeriodicCalendar : IStandardPeriodicCalendar
    {
        private readonly TimeSpan period;
        private readonly TimeSpan offset;

        /// <summary>
        /// Initializes a new instance of the <see cref="UtcStandardTimePeriodicCalendar"/> class.
        /// </summary>
        /// <param name="period">The period.</param>
        /// <param name="offset">The offset.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="period"/> should be greater than zero.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="offset"/> should be greater or equal than zero.</exception>
        public UtcStandardTimePeriodicCalendar(TimeSpan period, TimeSpan offset)
        {
            period.IsGreaterThan(TimeSpan.Zero);
            offset.IsGreaterOrEqualThan(TimeSpan.Zero);
            this.period = period;
            this.offset = offset;
        }

        /// <inheritdoc/>
        public TimeSpan Offset => offset;

        /// <inheritdoc/>
        public TimeSpan Period => period;

        /// <inheritdoc/>
        public DateTime Add(DateTime dateTime, TimeSpan value)
        {
            return dateTime.Add(value);
        }

        /// <inheritdoc/>
        public DateTime GetNext(DateTime dateTime)
        {
            return DateTimeHelper.Round(dateTime, period, offset) + period;
        }

        /// <inheritdoc/>
        public DateTime GetCurrent(DateTime dateTime)
        {
            return DateTimeHelper.Round(dateTime, period, offset);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return StringHelper.FormatCurrentUICulture("{0} (Period: {1}, Offset: {2})", GetType().Name, Period, Offset);
        }

        /// <summary>
        /// Returns a new calendar rather than changing this one, so instances stay immutable.
        /// </summary>
        IStandardPeriodicCalendar IStandardPeriodicCalendar.SetupOffset(TimeSpan offset)
        {
            offset.IsGreaterOrEqualThan(TimeSpan.Zero);
            return new UtcStandardTimePeriodicCalendar(period, offset);
        }
    }
}
