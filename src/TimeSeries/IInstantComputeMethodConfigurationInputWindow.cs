using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Instant compute method input window configuration.
    /// </summary>
    /// <remarks>Use this type to configure the input window of coded time series (e.g. configured via <see cref="CodedTimeSeriesBase{T}.OnInitialize(IInstantComputeMethodConfiguration)"/>).</remarks>
    public interface IInstantComputeMethodConfigurationInputWindow
    {
        /// <summary>
        /// Includes the beginning data sample (i.e. the just before to the next) in the compute method input window.
        /// <para>This method has no effect if not used in conjunction with <see cref="TakeBefore(TimeSpan)"/> or any <see cref="TakeBefore(RecurringPeriod, TimeSpan)"/>.</para>
        /// </summary>
        /// <returns>The current instance.</returns>
        IInstantComputeMethodConfigurationInputWindow IncludeBeginningDataSample();

        /// <summary>
        /// Includes the ending data sample (i.e. the just after to the next) in the compute method input window.
        /// <para>This method has no effect if not used in conjunction with <see cref="TakeAfter(TimeSpan)"/> or any <see cref="TakeAfter(RecurringPeriod, TimeSpan)"/>.</para>
        /// </summary>
        /// <returns>The current instance.</returns>
        IInstantComputeMethodConfigurationInputWindow IncludeEndingDataSample();

        /// <summary>
        /// Instructs to take a specified duration before the next data sample that would ideally need to be computed.
        /// </summary>
        /// <param name="duration">Duration to take into account before the next data sample.</param>
        /// <returns>The current instance.</returns>
        IInstantComputeMethodConfigurationInputWindow TakeBefore(TimeSpan duration);

        /// <summary>
        /// Instructs to take a specified duration after the next data sample that would ideally need to be computed.
        /// </summary>
        /// <param name="duration">Duration to take into account after the next data sample.</param>
        /// <returns>The current instance.</returns>
        IInstantComputeMethodConfigurationInputWindow TakeAfter(TimeSpan duration);

        /// <summary>
        /// Instructs to take a specified duration before the next data sample that would ideally need to be computed, aligned on the specified recurring period.
        /// </summary>
        /// <param name="period">Recurring period.</param>
        /// <param name="offset">Offset to add to each recurring period (i.e. use the optional offset to setup a period with no alignment, e.g. a 1 day period with a 2 hours offset).</param>
        /// <returns>The current instance.</returns>
        IInstantComputeMethodConfigurationInputWindow TakeBefore(RecurringPeriod period, TimeSpan offset = new TimeSpan());

        /// <summary>
        /// Instructs to take a specified duration after the next data sample that would ideally need to be computed,, aligned on the specified recurring period.
        /// </summary>
        /// <param name="period">Recurring period.</param>
        /// <param name="offset">Offset to add to each recurring period (i.e. use the optional offset to setup a period with no alignment, e.g. a 1 day period with a 2 hours offset).</param>
        /// <returns>The current instance.</returns>
        IInstantComputeMethodConfigurationInputWindow TakeAfter(RecurringPeriod period, TimeSpan offset = new TimeSpan());
    }
}
