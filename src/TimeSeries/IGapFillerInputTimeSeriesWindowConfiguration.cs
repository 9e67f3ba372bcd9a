using FendaVia.Em2s;
using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Instant gap filling compute method input window configuration.
    /// </summary>
    /// <remarks>Use this type to configure the input window of gap filling methods (e.g. configured via <see cref="GapFillerBase{T}.OnInitialize(IGapFillerConfiguration)"/>).</remarks>
    public interface IGapFillerInputTimeSeriesWindowConfiguration
    {
        /// <summary>
        /// Includes the beginning data sample (i.e. the just before to the next) in the compute method input window.
        /// <para>This method has no effect if not used in conjunction with <see cref="TakeBefore(TimeSpan)"/>.</para>
        /// </summary>
        /// <returns>The current instance.</returns>
        IGapFillerInputTimeSeriesWindowConfiguration IncludeBeginningDataSample();

        /// <summary>
        /// Includes the ending data sample (i.e. the just after to the next) in the compute method input window.
        /// <para>This method has no effect if not used in conjunction with <see cref="TakeAfter(TimeSpan)"/>.</para>
        /// </summary>
        /// <returns>The current instance.</returns>
        IGapFillerInputTimeSeriesWindowConfiguration IncludeEndingDataSample();

        /// <summary>
        /// Instructs to take a specified duration before the next data sample that would ideally need to be computed.
        /// </summary>
        /// <param name="duration">Duration to take into account before the next data sample.</param>
        /// <returns>The current instance.</returns>
        IGapFillerInputTimeSeriesWindowConfiguration TakeBefore(TimeSpan duration);

        /// <summary>
        /// Instructs to take a specified duration after the next data sample that would ideally need to be computed.
        /// </summary>
        /// <param name="duration">Duration to take into account after the next data sample.</param>
        /// <returns>The current instance.</returns>
        IGapFillerInputTimeSeriesWindowConfiguration TakeAfter(TimeSpan duration);
    }
}
