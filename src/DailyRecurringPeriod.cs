using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// A period that occurs every day at a given local time.
    /// </summary>
    public sealed class DailyRecurringPeriod : RecurringPeriod
    {
        private static readonly TimeSpan Day = TimeSpan.FromDays(1);

        private readonly TimeSpan offset;

        /// <summary>
        /// Initializes a new instance of the <see cref="DailyRecurringPeriod"/> class.
        /// </summary>
        /// <param name="offset">The local time of the day at which the period occurs, from midnight.</param>
        public DailyRecurringPeriod(TimeSpan offset)
        {
            this.offset = offset;
        }

        /// <inheritdoc/>
        public override DateTime GetNext(DateTime time, TimeZoneInfo timeZone)
        {
            return GetNextLocalOccurrence(time, timeZone, Floor, Shift);
        }

        /// <inheritdoc/>
        public override DateTime GetPrevious(DateTime time, TimeZoneInfo timeZone)
        {
            return GetPreviousLocalOccurrence(time, timeZone, Floor, Shift);
        }

        private DateTime Floor(DateTime local)
        {
            return DateTimeHelper.Round(local, Day, offset);
        }

        private static DateTime Shift(DateTime occurrence, int count)
        {
            return occurrence.AddDays(count);
        }
    }
}
