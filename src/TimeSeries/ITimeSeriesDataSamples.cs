using System.Collections.Generic;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// The data samples of a time series, whatever the type of their values.
    /// </summary>
    public interface ITimeSeriesDataSamples
    {
        /// <summary>
        /// Gets the time series.
        /// </summary>
        TimeSeriesBase TimeSeries { get; }

        /// <summary>
        /// Gets the data samples.
        /// </summary>
        IReadOnlyList<DataSample> DataSamples { get; }
    }
}
