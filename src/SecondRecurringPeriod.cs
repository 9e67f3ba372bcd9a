using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// A period that occurs every given number of seconds, counted from local midnight.
    /// </summary>
    public sealed class SecondRecurringPeriod : RecurringPeriod
    {
        private readonly TimeSpan period;

        /// <summary>
        /// Initializes a new instance of the <see cref="SecondRecurringPeriod"/> class.
        /// </summary>
        /// <param name="value">The number of seconds between two occurrences.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is not defined.</exception>
        public SecondRecurringPeriod(SecondRecurringPeriodValue value)
        {
            ValidationHelper.IsDefined(value, nameof(value));

            period = TimeSpan.FromSeconds((int)value);
        }

        /// <inheritdoc/>
        public override DateTime GetNext(DateTime time, TimeZoneInfo timeZone)
        {
            return GetNextAlignedOccurrence(time, timeZone, period, TimeSpan.Zero);
        }

        /// <inheritdoc/>
        public override DateTime GetPrevious(DateTime time, TimeZoneInfo timeZone)
        {
            return GetPreviousAlignedOccurrence(time, timeZone, period, TimeSpan.Zero);
        }
    }
}
