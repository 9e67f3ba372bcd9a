using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Conversions between UTC and the local time of the zone of an <see cref="ITimeService"/>.
    /// </summary>
    public static class TimeServiceExtensions
    {
        /// <summary>
        /// Converts a UTC date and time to the local time of the zone of the time service.
        /// </summary>
        /// <param name="timeService">The time service.</param>
        /// <param name="utcDateTime">A UTC date and time.</param>
        /// <returns>The local date and time, of kind <see cref="DateTimeKind.Unspecified"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="timeService"/> is <see langword="null"/>.</exception>
        public static DateTime ConvertTimeToLocal(this ITimeService timeService, DateTime utcDateTime)
        {
            ValidationHelper.IsNotNull(timeService, nameof(timeService));

            DateTime local = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utcDateTime, DateTimeKind.Utc), timeService.TimeZone);
            return DateTime.SpecifyKind(local, DateTimeKind.Unspecified);
        }

        /// <summary>
        /// Converts a local time of the zone of the time service to UTC. A local time that the clocks skip (spring
        /// forward) gives the instant as far after the change as the time is after the last valid one (02:30 in a
        /// zone jumping from 02:00 to 03:00 gives 03:30); a local time that the clocks go through twice gives its
        /// first instant.
        /// </summary>
        /// <param name="timeService">The time service.</param>
        /// <param name="localDateTime">A local date and time of the zone; its kind is ignored.</param>
        /// <returns>The UTC date and time, of kind <see cref="DateTimeKind.Utc"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="timeService"/> is <see langword="null"/>.</exception>
        public static DateTime ConvertTimeToUtc(this ITimeService timeService, DateTime localDateTime)
        {
            ValidationHelper.IsNotNull(timeService, nameof(timeService));

            return localDateTime.ConvertTimeToUtcWithDaylightSavings(timeService.TimeZone, true);
        }
    }
}
