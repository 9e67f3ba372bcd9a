using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// The stored properties of a time series.
    /// </summary>
    public interface ITimeSeriesProperties : ITimeSeriesPersistableProperties
    {
        /// <summary>
        /// Gets the time of the first data sample, or <see langword="null"/> if there is none.
        /// </summary>
        DateTime? FirstDataSampleTime { get; }

        /// <summary>
        /// Gets the time of the last data sample, or <see langword="null"/> if there is none.
        /// </summary>
        DateTime? LastDataSampleTime { get; }
    }
}
