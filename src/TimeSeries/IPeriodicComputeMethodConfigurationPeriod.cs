using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Periodic compute method period configuration.
    /// </summary>
    public interface IPeriodicComputeMethodConfigurationPeriod
    {
        /// <summary>
        /// Aligns the period in local time using the specified time service.
        /// </summary>
        /// <param name="timeService">Time service.</param>
        /// <returns>The current instance.</returns>
        IPeriodicComputeMethodConfigurationPeriod InLocalTime(ITimeService timeService);

        /// <summary>
        /// Adds an offset to each period.
        /// </summary>
        /// <param name="offset">Period offset.</param>
        /// <returns>The current instance.</returns>
        IPeriodicComputeMethodConfigurationPeriod WithOffset(TimeSpan offset);

        /// <summary>
        /// Computes the last period only when it is complete.
        /// </summary>
        /// <returns>The current instance.</returns>
        IPeriodicComputeMethodConfigurationPeriod WithComputeWhenLastPeriodIsComplete();

        /// <summary>
        /// Computes the last period even when it is incomplete.
        /// </summary>
        /// <returns>The current instance.</returns>
        IPeriodicComputeMethodConfigurationPeriod WithComputeWhenLastPeriodIsIncomplete();
    }
}
