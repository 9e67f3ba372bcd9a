using System;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Em2s
{
    /// <summary>
    /// The time service of the applications: the system clock, and the time zone of the machine unless another
    /// one is given.
    /// </summary>
    public class TimeService : ITimeService
    {
        /// <summary>
        /// The longest single wait; <see cref="Task.Delay(TimeSpan, CancellationToken)"/> accepts no more than
        /// about 49 days, so longer waits are made of several, the clock being read again after each.
        /// </summary>
        private static readonly TimeSpan MaximumDelay = TimeSpan.FromDays(1);

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeService"/> class in the time zone of the machine.
        /// </summary>
        public TimeService()
            : this(TimeZoneInfo.Local)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeService"/> class in a given time zone.
        /// </summary>
        /// <param name="timeZone">The time zone of the application.</param>
        /// <exception cref="ArgumentNullException"><paramref name="timeZone"/> is <see langword="null"/>.</exception>
        public TimeService(TimeZoneInfo timeZone)
        {
            ValidationHelper.IsNotNull(timeZone, nameof(timeZone));

            TimeZone = timeZone;
        }

        /// <inheritdoc/>
        public TimeZoneInfo TimeZone { get; }

        /// <inheritdoc/>
        public DateTime GetCurrentUtcTime()
        {
            return DateTime.UtcNow;
        }

        /// <inheritdoc/>
        public DateTime GetCurrentUtcTimeInSeconds()
        {
            DateTime now = GetCurrentUtcTime();
            return new DateTime(now.Ticks - (now.Ticks % TimeSpan.TicksPerSecond), DateTimeKind.Utc);
        }

        /// <inheritdoc/>
        public async Task DelayUntilAsync(DateTime utcTime, CancellationToken cancellationToken)
        {
            TimeSpan remaining = utcTime - GetCurrentUtcTime();
            while (remaining > TimeSpan.Zero)
            {
                await Task.Delay(remaining < MaximumDelay ? remaining : MaximumDelay, cancellationToken).ConfigureAwait(false);
                remaining = utcTime - GetCurrentUtcTime();
            }
        }
    }
}
