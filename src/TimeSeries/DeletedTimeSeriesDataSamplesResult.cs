namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// The number of data samples deleted from a time series.
    /// </summary>
    public sealed class DeletedTimeSeriesDataSamplesResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeletedTimeSeriesDataSamplesResult"/> class.
        /// </summary>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="count">The number of data samples deleted.</param>
        public DeletedTimeSeriesDataSamplesResult(ITimeSeries timeSeries, int count)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsGreaterOrEqualThan(count, 0, nameof(count));

            TimeSeries = timeSeries;
            Count = count;
        }

        /// <summary>
        /// Gets the time series.
        /// </summary>
        public ITimeSeries TimeSeries { get; }

        /// <summary>
        /// Gets the number of data samples deleted.
        /// </summary>
        public int Count { get; }
    }
}
