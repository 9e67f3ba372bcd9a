namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// A data sample of a time series, whatever the type of its value.
    /// </summary>
    public interface ITimeSeriesDataSample
    {
        /// <summary>
        /// Gets the time series.
        /// </summary>
        TimeSeriesBase TimeSeries { get; }

        /// <summary>
        /// Gets the data sample, or <see langword="null"/> if there is none.
        /// </summary>
        DataSample DataSample { get; }
    }
}
