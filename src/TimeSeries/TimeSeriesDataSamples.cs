using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// The data samples of a time series.
    /// </summary>
    /// <typeparam name="TValue">The type of the values.</typeparam>
    public sealed class TimeSeriesDataSamples<TValue> : ITimeSeriesDataSamples
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSeriesDataSamples{TValue}"/> class.
        /// </summary>
        /// <param name="timeSeries">The time series, a <see cref="TimeSeriesBase{TValue}"/>.</param>
        /// <param name="dataSamples">The data samples, copied in the given order.</param>
        public TimeSeriesDataSamples(ITimeSeries<TValue> timeSeries, IEnumerable<DataSample<TValue>> dataSamples)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsNotNull(dataSamples, nameof(dataSamples));

            DataSample<TValue>[] copy = dataSamples.ToArray();
            ValidationHelper.AllItemsAreNotNull(copy, nameof(dataSamples));

            // Every time series is a TimeSeriesBase<TValue>; the cast throws for any other
            // implementation of the interface.
            TimeSeries = (TimeSeriesBase<TValue>)timeSeries;
            DataSamples = copy;
        }

        /// <summary>
        /// Gets the time series.
        /// </summary>
        public TimeSeriesBase<TValue> TimeSeries { get; }

        /// <summary>
        /// Gets the data samples.
        /// </summary>
        public IReadOnlyList<DataSample<TValue>> DataSamples { get; }

        TimeSeriesBase ITimeSeriesDataSamples.TimeSeries => TimeSeries;

        IReadOnlyList<DataSample> ITimeSeriesDataSamples.DataSamples => DataSamples;
    }
}
