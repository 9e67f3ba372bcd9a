using System;
using System.Collections.Generic;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Extension methods for <see cref="IPeriodicCalendar"/>.
    /// </summary>
    public static class PeriodicCalendarExtensions
    {
        /// <summary>
        /// Lists the period times of a calendar from a start time to an end time, both included. When the end
        /// time falls inside a period, the time that ends that incomplete period can be listed last.
        /// </summary>
        /// <param name="calendar">The calendar.</param>
        /// <param name="startTime">The UTC start time.</param>
        /// <param name="endTime">The UTC end time.</param>
        /// <param name="includeIncompleteLastPeriod">
        /// <see langword="true"/> to list, when <paramref name="endTime"/> is not a period time, the first period
        /// time after it.
        /// </param>
        /// <returns>The period times, in ascending order.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="calendar"/> is <see langword="null"/>.</exception>
        public static IEnumerable<DateTime> CreatePeriodicSequenceTime(this IPeriodicCalendar calendar, DateTime startTime, DateTime endTime, bool includeIncompleteLastPeriod)
        {
            ValidationHelper.IsNotNull(calendar, nameof(calendar));

            return Enumerate(calendar, startTime, endTime, includeIncompleteLastPeriod);
        }

        private static IEnumerable<DateTime> Enumerate(IPeriodicCalendar calendar, DateTime startTime, DateTime endTime, bool includeIncompleteLastPeriod)
        {
            DateTime time = calendar.GetCurrent(startTime);
            if (time < startTime)
            {
                time = calendar.GetNext(startTime);
            }

            while (time <= endTime)
            {
                yield return time;

                if (time == endTime)
                {
                    yield break;
                }

                time = calendar.GetNext(time);
            }

            if (includeIncompleteLastPeriod)
            {
                yield return time;
            }
        }
    }
}
