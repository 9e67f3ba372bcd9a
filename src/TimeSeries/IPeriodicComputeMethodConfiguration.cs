using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Defines the periodic compute method configuration.
    /// </summary>
    public interface IPeriodicComputeMethodConfiguration
    {
        /// <summary>
        /// Gets the service provider.
        /// </summary>
        IServiceProvider ServiceProvider { get; }

        /// <summary>
        /// Setups the offset of the compute period.
        /// </summary>
        /// <param name="offset">Period offset.</param>
        [Obsolete("Use the SetupPeriod(TimeSpan).WithOffset(TimeSpan) fluent configuration instead")]
        void SetupPeriodOffset(TimeSpan offset);

        /// <summary>
        /// Setups the compute period using the specified calendar.
        /// </summary>
        /// <param name="calendar">Periodic calendar.</param>
        void SetupPeriod(IPeriodicCalendar calendar);

        /// <summary>
        /// Setups the compute period.
        /// </summary>
        /// <param name="period">Compute period.</param>
        /// <returns>The period configuration.</returns>
        IPeriodicComputeMethodConfigurationPeriod SetupPeriod(TimeSpan period);

        /// <summary>
        /// Sets the input window like its duration and the side of the input time series to take into account.
        /// </summary>
        /// <typeparam name="TValue">Value type.</typeparam>
        /// <param name="input">The input source.</param>
        IPeriodicComputeMethodConfigurationInputWindow SetupInputWindow<TValue>(TimeSeriesBase<TValue> input);

        /// <summary>
        /// Sets the input window of the specified input.
        /// </summary>
        /// <typeparam name="TValue">Value type.</typeparam>
        /// <param name="input">The input source.</param>
        /// <param name="timeWindow">Duration of the input window.</param>
        /// <param name="includeBeginningDataSample">Whether the beginning data sample is included.</param>
        /// <param name="includeEndingDataSample">Whether the ending data sample is included.</param>
        [Obsolete("Use the SetupInputWindow(TimeSeriesBase<TValue>) method instead with the fluent configuration.")]
        void SetupInputWindow<TValue>(TimeSeriesBase<TValue> input, TimeSpan timeWindow, bool includeBeginningDataSample, bool includeEndingDataSample);

        /// <summary>
        /// Setups the time to be passed to the compute method.
        /// </summary>
        /// <param name="computeMode">Time compute mode.</param>
        [Obsolete("Use the SetupInputWindow(TimeSeriesBase<TValue>) method instead with the TakeAfter() method to retrieve input data after the data sample to compute.")]
        void SetupTimeComputeMode(PeriodicTimeComputeMode computeMode);
    }
}
