using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// A period that occurs every given number of months, on a given day of the month at a given local time. The
    /// months are counted from January, so every 3 months means January, April, July and October.
    /// </summary>
    public sealed class MonthlyRecurringPeriod : RecurringPeriod
    {
        private readonly int months;
        private readonly int day;
        private readonly TimeSpan offsetTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="MonthlyRecurringPeriod"/> class.
        /// </summary>
        /// <param name="value">The number of months between two occurrences.</param>
        /// <param name="offsetDay">The day of the month of the occurrences.</param>
        /// <param name="offsetTime">The local time of that day at which the period occurs, from midnight.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> or <paramref name="offsetDay"/> is not defined.</exception>
        public MonthlyRecurringPeriod(MonthlyRecurringPeriodValue value, RecurringPeriodDayOffset offsetDay, TimeSpan offsetTime)
        {
            ValidationHelper.IsDefined(value, nameof(value));
            ValidationHelper.IsDefined(offsetDay, nameof(offsetDay));

            months = (int)value;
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
            int month = MonthIndex(local - offsetTime);
            month -= month % months;
            DateTime occurrence = Occurrence(month);
            return occurrence <= local ? occurrence : Occurrence(month - months);
        }

        private DateTime Shift(DateTime occurrence, int count)
        {
            return Occurrence(MonthIndex(occurrence - offsetTime) + (count * months));
        }

        /// <summary>
        /// Gives the number of months from January of year 1 to the month of a date.
        /// </summary>
        private static int MonthIndex(DateTime date)
        {
            return ((date.Year - 1) * 12) + date.Month - 1;
        }

        /// <summary>
        /// Gives the occurrence of a month, counted from January of year 1.
        /// </summary>
        private DateTime Occurrence(int monthIndex)
        {
            return new DateTime((monthIndex / 12) + 1, (monthIndex % 12) + 1, day).Add(offsetTime);
        }
    }
}
