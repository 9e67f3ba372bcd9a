namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// A data sample of a time series.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    public sealed class TimeSeriesDataSample<TValue> : ITimeSeriesDataSample
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSeriesDataSample{TValue}"/> class.
        /// </summary>
        /// <param name="timeSeries">The time series, a <see cref="TimeSeriesBase{TValue}"/>.</param>
        /// <param name="dataSample">The data sample, or <see langword="null"/> if there is none.</param>
        public TimeSeriesDataSample(ITimeSeries<TValue> timeSeries, DataSample<TValue> dataSample)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

            TimeSeries = (TimeSeriesBase<TValue>)timeSeries;
            DataSample = dataSample;
        }

        /// <summary>
        /// Gets the time series.
        /// </summary>
        public TimeSeriesBase<TValue> TimeSeries { get; }

        /// <summary>
        /// Gets the data sample, or <see langword="null"/> if there is none.
        /// </summary>
        public DataSample<TValue> DataSample { get; }

        TimeSeriesBase ITimeSeriesDataSample.TimeSeries => TimeSeries;

        DataSample ITimeSeriesDataSample.DataSample => DataSample;
    }
}
