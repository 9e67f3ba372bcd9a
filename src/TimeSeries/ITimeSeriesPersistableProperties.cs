using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// The properties of a time series that are saved with its data samples.
    /// </summary>
    public interface ITimeSeriesPersistableProperties
    {
        /// <summary>
        /// Gets the time of the last computation of the time series, if any.
        /// </summary>
        DateTime? LastComputeTime { get; }

        /// <summary>
        /// Gets the time up to which the data samples are locked, if any.
        /// </summary>
        DateTime? LockTime { get; }
    }
}
