namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents a source configuration for a <see cref="GapFillerBase"/> or <see cref="ValidatorBase"/> object.
    /// </summary>
    public interface ITimeSeriesSource
    {
        /// <summary>
        /// Gets the source time series.
        /// </summary>
        TimeSeriesBase TimeSeries { get; }
    }
}
