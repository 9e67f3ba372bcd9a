using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// A calendar of periods: it steps through the times at which periods start, and adds durations the way its
    /// periods count them (in local time for the local calendars). All times are UTC.
    /// </summary>
    /// <seealso cref="PeriodicCalendarExtensions"/>
    public interface IPeriodicCalendar
    {
        /// <summary>
        /// Adds a duration to a time.
        /// </summary>
        /// <param name="dateTime">The UTC time.</param>
        /// <param name="value">The duration to add; it may be negative.</param>
        /// <returns>The UTC time that is <paramref name="value"/> after <paramref name="dateTime"/> on this calendar.</returns>
        DateTime Add(DateTime dateTime, TimeSpan value);

        /// <summary>
        /// Gets the start of the period that holds a time: the time itself when it starts a period.
        /// </summary>
        /// <param name="dateTime">The UTC time.</param>
        /// <returns>The UTC start of the period.</returns>
        DateTime GetCurrent(DateTime dateTime);

        /// <summary>
        /// Gets the start of the period that follows a time, strictly after it.
        /// </summary>
        /// <param name="dateTime">The UTC time.</param>
        /// <returns>The UTC start of the next period.</returns>
        DateTime GetNext(DateTime dateTime);
    }
}
