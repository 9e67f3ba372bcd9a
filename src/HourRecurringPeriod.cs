using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// A period that occurs every given number of hours, counted from local midnight, at a given offset within
    /// the period; for example every 6 hours at 00:30 occurs at 00:30, 06:30, 12:30 and 18:30.
    /// </summary>
    public sealed class HourRecurringPeriod : RecurringPeriod
    {
        private readonly TimeSpan period;
        private readonly TimeSpan offset;

        /// <summary>
        /// Initializes a new instance of the <see cref="HourRecurringPeriod"/> class.
        /// </summary>
        /// <param name="value">The number of hours between two occurrences.</param>
        /// <param name="offset">The offset of the occurrences within the period.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is not defined.</exception>
        public HourRecurringPeriod(HourRecurringPeriodValue value, TimeSpan offset)
        {
            ValidationHelper.IsDefined(value, nameof(value));

            period = TimeSpan.FromHours((int)value);
            this.offset = offset;
        }

        /// <inheritdoc/>
        public override DateTime GetNext(DateTime time, TimeZoneInfo timeZone)
        {
            return GetNextAlignedOccurrence(time, timeZone, period, offset);
        }

        /// <inheritdoc/>
        public override DateTime GetPrevious(DateTime time, TimeZoneInfo timeZone)
        {
            return GetPreviousAlignedOccurrence(time, timeZone, period, offset);
        }
    }
}
