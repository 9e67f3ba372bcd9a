namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// The options for the time series manager.
    /// </summary>
    public class TimeSeriesManagerOptions
    {
        /// <summary>
        /// Gets or sets the maximum number of concurrent requests that can be run in a time series manager, which defaults to 2^31-1 (int32.MaxValue).
        /// </summary>
        /// <value>
        /// The maximum number of concurrent requests.
        /// </value>
        public int MaxConcurrentRequestsNumber { get; set; } = int.MaxValue;
    }
}
