using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Periodic compute method input window configuration.
    /// </summary>
    public interface IPeriodicComputeMethodConfigurationInputWindow
    {
        /// <summary>
        /// Includes the beginning data sample in the compute method input window.
        /// </summary>
        /// <returns>The current instance.</returns>
        IPeriodicComputeMethodConfigurationInputWindow IncludeBeginningDataSample();

        /// <summary>
        /// Includes the ending data sample in the compute method input window.
        /// </summary>
        /// <returns>The current instance.</returns>
        IPeriodicComputeMethodConfigurationInputWindow IncludeEndingDataSample();

        /// <summary>
        /// Instructs to take a specified duration before the data sample to compute.
        /// </summary>
        /// <param name="duration">Duration to take into account before the data sample.</param>
        /// <returns>The current instance.</returns>
        IPeriodicComputeMethodConfigurationInputWindow TakeBefore(TimeSpan duration);

        /// <summary>
        /// Instructs to take a specified duration after the data sample to compute.
        /// </summary>
        /// <param name="duration">Duration to take into account after the data sample.</param>
        /// <returns>The current instance.</returns>
        IPeriodicComputeMethodConfigurationInputWindow TakeAfter(TimeSpan duration);
    }
}
