namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// The data samples to delete from one time series.
    /// </summary>
    public sealed class TimeSeriesDataSamplesDeletion
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSeriesDataSamplesDeletion"/> class.
        /// </summary>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="criteria">The data samples to delete.</param>
        public TimeSeriesDataSamplesDeletion(TimeSeriesBase timeSeries, DataSamplesDeletionCriteria criteria)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsNotNull(criteria, nameof(criteria));

            TimeSeries = timeSeries;
            Criteria = criteria;
        }

        /// <summary>
        /// Gets the time series.
        /// </summary>
        public TimeSeriesBase TimeSeries { get; }

        /// <summary>
        /// Gets the data samples to delete.
        /// </summary>
        public DataSamplesDeletionCriteria Criteria { get; }
    }
}
