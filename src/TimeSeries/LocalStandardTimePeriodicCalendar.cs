using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents a periodic time calendar using local time.
    /// </summary>
    /// <remarks>
    /// This implementation doesn't handle daylight saving time because the underlying period is assumed to be standard (greater or equal than one day: day, week, month).
    /// </remarks>
    public sealed class LocalStandardTimePeriodicCalendar : IStandardPeriodicCalendar
    {
        private readonly TimeSpan period;
        private readonly TimeSpan offset;
        private readonly ITimeService timeService;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalStandardTimePeriodicCalendar"/> class.
        /// </summary>
        /// <param name="period">The period.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="timeService">The time service.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="period"/> should be greater than zero.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="offset"/> should be greater or equal than zero.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="timeService" /> is <see langword="null" />.</exception>
        public LocalStandardTimePeriodicCalendar(TimeSpan period, TimeSpan offset, ITimeService timeService)
        {
            // Period must be strictly positive and offset zero or more, since both feed rounding
            // of local times.
            period.IsGreaterThan(TimeSpan.Zero);
            offset.IsGreaterOrEqualThan(TimeSpan.Zero);
            timeService.IsNotNull(nameof(timeService));
            this.period = period;
            this.offset = offset;
            this.timeService = timeService;
        }

        /// <summary>
        /// Gets the time service.
        /// </summary>
        /// <value>The time service.</value>
        public ITimeService TimeService => timeService;

        /// <inheritdoc/>
        public TimeSpan Offset => offset;
        
        /// <inheritdoc/>
        public TimeSpan Period => period;

        /// <inheritdoc/>
        public DateTime Add(DateTime dateTime, TimeSpan value)
        {
            // Arithmetic happens in local time so that adding a day keeps the same local clock
            // time across time zone offsets.
            DateTime local = timeService.ConvertTimeToLocal(dateTime);
            local = local.Add(value);
            return timeService.ConvertTimeToUtc(local);
        }

        /// <inheritdoc/>
        public DateTime GetNext(DateTime dateTime)
        {
            DateTime local = timeService.ConvertTimeToLocal(dateTime);
            // Rounds the local time to its period boundary shifted by offset, then steps one
            // period ahead; the result is converted back to UTC.
            local = DateTimeHelper.Round(local, period, offset);
            local += period;
            return timeService.ConvertTimeToUtc(local);
        }

        /// <inheritdoc/>
        public DateTime GetCurrent(DateTime dateTime)
        {
            DateTime local = timeService.ConvertTimeToLocal(dateTime);
            local = DateTimeHelper.Round(local, period, offset);
            return timeService.ConvertTimeToUtc(local);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return StringHelper.FormatCurrentUICulture("{0} (Period: {1}, Offset: {2})", GetType().Name, Period, Offset);
        }

        /// <summary>
        /// Returns a new calendar rather than changing this one, so instances stay immutable.
        /// </summary>
        IStandardPeriodicCalendar IStandardPeriodicCalendar.SetupOffset(TimeSpan offset)
        {
            offset.IsGreaterOrEqualThan(TimeSpan.Zero);
            return new LocalStandardTimePeriodicCalendar(period, offset, timeService);
        }
    }
}
