using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// A calendar of periods of one fixed duration, shifted by an offset.
    /// </summary>
    public interface IStandardPeriodicCalendar : IPeriodicCalendar
    {
        /// <summary>
        /// Gets the duration of the periods.
        /// </summary>
        /// <value>The period.</value>
        TimeSpan Period { get; }

        /// <summary>
        /// Gives a calendar of the same kind and period with another offset; this calendar is not changed.
        /// </summary>
        /// <param name="offset">The offset; it cannot be negative.</param>
        /// <returns>The new calendar.</returns>
        IStandardPeriodicCalendar SetupOffset(TimeSpan offset);
    }
}
