using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// A period that occurs every given number of minutes, counted from local midnight, at a given number of
    /// seconds within the period.
    /// </summary>
    public sealed class MinuteRecurringPeriod : RecurringPeriod
    {
        private readonly TimeSpan period;
        private readonly TimeSpan offset;

        /// <summary>
        /// Initializes a new instance of the <see cref="MinuteRecurringPeriod"/> class.
        /// </summary>
        /// <param name="value">The number of minutes between two occurrences.</param>
        /// <param name="offset">The offset of the occurrences within the period, in seconds.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is not defined.</exception>
        public MinuteRecurringPeriod(MinuteRecurringPeriodValue value, int offset)
        {
            ValidationHelper.IsDefined(value, nameof(value));

            period = TimeSpan.FromMinutes((int)value);
            this.offset = TimeSpan.FromSeconds(offset);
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
