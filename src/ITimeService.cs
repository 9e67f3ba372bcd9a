using System;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Gives the application its clock and its time zone: the current UTC time, a wait until a given UTC time, and
    /// (through <see cref="TimeServiceExtensions"/>) the conversions between UTC and the local time of the zone.
    /// </summary>
    public interface ITimeService
    {
        /// <summary>
        /// Gets the time zone in which local times, recurring periods and calendars are expressed.
        /// </summary>
        /// <value>The time zone of the application.</value>
        TimeZoneInfo TimeZone { get; }

        /// <summary>
        /// Gets the current date and time in UTC.
        /// </summary>
        /// <returns>The current UTC date and time, of kind <see cref="DateTimeKind.Utc"/>.</returns>
        DateTime GetCurrentUtcTime();

        /// <summary>
        /// Gets the current date and time in UTC, truncated to the second.
        /// </summary>
        /// <returns>The current UTC date and time in whole seconds, of kind <see cref="DateTimeKind.Utc"/>.</returns>
        DateTime GetCurrentUtcTimeInSeconds();

        /// <summary>
        /// Waits until the clock of this service reaches a given UTC time; returns at once when that time is past.
        /// </summary>
        /// <param name="utcTime">The UTC time to wait for.</param>
        /// <param name="cancellationToken">A token that cancels the wait.</param>
        /// <returns>A task that completes at <paramref name="utcTime"/>.</returns>
        /// <exception cref="TaskCanceledException">The wait was cancelled.</exception>
        Task DelayUntilAsync(DateTime utcTime, CancellationToken cancellationToken);
    }
}
