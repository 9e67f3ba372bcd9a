namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents an input time series of a time series object.
    /// </summary>
    internal interface IInputTimeSeries
    {
        /// <summary>
        /// Gets the repository used to read the input data samples.
        /// </summary>
        IInputTimeSeriesRepository Repository { get; }

        /// <summary>
        /// Gets the input time series.
        /// </summary>
        TimeSeriesBase TimeSeries { get; }

        /// <summary>
        /// Gets the time series object using the input.
        /// </summary>
        ITimeSeriesObject Object { get; }
    }
}
