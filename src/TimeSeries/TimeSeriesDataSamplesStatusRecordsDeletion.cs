namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// The status records of data samples to delete from one time series.
    /// </summary>
    public sealed class TimeSeriesDataSamplesStatusRecordsDeletion
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSeriesDataSamplesStatusRecordsDeletion"/> class.
        /// </summary>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="criteria">The status records to delete.</param>
        public TimeSeriesDataSamplesStatusRecordsDeletion(TimeSeriesBase timeSeries, DataSamplesStatusRecordsDeletionCriteria criteria)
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
        /// Gets the status records to delete.
        /// </summary>
        public DataSamplesStatusRecordsDeletionCriteria Criteria { get; }
    }
}
