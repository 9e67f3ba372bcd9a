using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// A period that occurs every given number of weeks, on a given day of the week at a given local time. Weeks
    /// run from Monday and are counted from the first one of year 1, so every other week keeps the same weeks from
    /// one instance to another.
    /// </summary>
    public sealed class WeeklyRecurringPeriod : RecurringPeriod
    {
        private readonly TimeSpan period;
        private readonly TimeSpan offset;

        /// <summary>
        /// Initializes a new instance of the <see cref="WeeklyRecurringPeriod"/> class.
        /// </summary>
        /// <param name="value">The number of weeks between two occurrences.</param>
        /// <param name="dayOfWeek">The day of the week of the occurrences.</param>
        /// <param name="offsetTime">The local time of that day at which the period occurs, from midnight.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> or <paramref name="dayOfWeek"/> is not defined.</exception>
        public WeeklyRecurringPeriod(WeeklyRecurringPeriodValue value, WeeklyDayOffset dayOfWeek, TimeSpan offsetTime)
        {
            ValidationHelper.IsDefined(value, nameof(value));
            ValidationHelper.IsDefined(dayOfWeek, nameof(dayOfWeek));

            period = TimeSpan.FromDays(7 * (int)value);
            // DateTime.MinValue is a Monday, the origin of the rounding.
            offset = TimeSpan.FromDays(((int)dayOfWeek + 6) % 7) + offsetTime;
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
            return DateTimeHelper.Round(local, period, offset);
        }

        private DateTime Shift(DateTime occurrence, int count)
        {
            return occurrence.AddTicks(period.Ticks * count);
        }
    }
}
