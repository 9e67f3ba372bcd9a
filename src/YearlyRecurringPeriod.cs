using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// A period that occurs every year, on a given day of a given month at a given local time.
    /// </summary>
    public sealed class YearlyRecurringPeriod : RecurringPeriod
    {
        private readonly int month;
        private readonly int day;
        private readonly TimeSpan offsetTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="YearlyRecurringPeriod"/> class.
        /// </summary>
        /// <param name="offsetMonth">The month of the occurrences.</param>
        /// <param name="offsetDay">The day of that month.</param>
        /// <param name="offsetTime">The local time of that day at which the period occurs, from midnight.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="offsetMonth"/> or <paramref name="offsetDay"/> is not defined.</exception>
        public YearlyRecurringPeriod(Month offsetMonth, RecurringPeriodDayOffset offsetDay, TimeSpan offsetTime)
        {
            ValidationHelper.IsDefined(offsetMonth, nameof(offsetMonth));
            ValidationHelper.IsDefined(offsetDay, nameof(offsetDay));

            month = (int)offsetMonth;
            day = (int)offsetDay;
            this.offsetTime = offsetTime;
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
            int year = (local - offsetTime).Year;
            DateTime occurrence = Occurrence(year);
            return occurrence <= local ? occurrence : Occurrence(year - 1);
        }

        private DateTime Shift(DateTime occurrence, int count)
        {
            return Occurrence((occurrence - offsetTime).Year + count);
        }

        private DateTime Occurrence(int year)
        {
            return new DateTime(year, month, day).Add(offsetTime);
        }
    }
}
