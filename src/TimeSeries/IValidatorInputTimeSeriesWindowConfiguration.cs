using FendaVia.Em2s;
using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Validation method input window configuration.
    /// </summary>
    /// <remarks>Use this type to configure the input window of validation methods (e.g. configured via <see cref="ValidatorBase{T}.OnInitialize(IValidatorConfiguration)"/>).</remarks>
    public interface IValidatorInputTimeSeriesWindowConfiguration
    {
        /// <summary>
        /// Includes the beginning data sample (i.e. the just before to the next) in the compute method input window.
        /// <para>This method has no effect if not used in conjunction with <see cref="TakeBefore(TimeSpan)"/>.</para>
        /// </summary>
        /// <returns>The current instance.</returns>
        IValidatorInputTimeSeriesWindowConfiguration IncludeBeginningDataSample();

        /// <summary>
        /// Includes the ending data sample (i.e. the just after to the next) in the compute method input window.
        /// <para>This method has no effect if not used in conjunction with <see cref="TakeAfter(TimeSpan)"/>.</para>
        /// </summary>
        /// <returns>The current instance.</returns>
        IValidatorInputTimeSeriesWindowConfiguration IncludeEndingDataSample();

        /// <summary>
        /// Instructs to take a specified duration before the next data sample that would ideally need to be computed.
        /// </summary>
        /// <param name="duration">Duration to take into account before the next data sample.</param>
        /// <returns>The current instance.</returns>
        IValidatorInputTimeSeriesWindowConfiguration TakeBefore(TimeSpan duration);

        /// <summary>
        /// Instructs to take a specified duration after the next data sample that would ideally need to be computed.
        /// </summary>
        /// <param name="duration">Duration to take into account after the next data sample.</param>
        /// <returns>The current instance.</returns>
        IValidatorInputTimeSeriesWindowConfiguration TakeAfter(TimeSpan duration);
    }
}
