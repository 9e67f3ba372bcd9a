using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// The saved data samples of a time series.
    /// </summary>
    /// <typeparam name="TValue">The type of the values.</typeparam>
    public sealed class SavedTimeSeriesDataSamples<TValue>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SavedTimeSeriesDataSamples{TValue}"/> class.
        /// </summary>
        /// <param name="timeSeries">The time series, a <see cref="TimeSeriesBase{TValue}"/>.</param>
        /// <param name="dataSamples">The saved data samples, one per data sample given to save, in the same order.</param>
        public SavedTimeSeriesDataSamples(ITimeSeries<TValue> timeSeries, IReadOnlyList<SavedDataSample<TValue>> dataSamples)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.AllItemsAreNotNull(dataSamples, nameof(dataSamples));

            TimeSeries = (TimeSeriesBase<TValue>)timeSeries;
            DataSamples = dataSamples.ToArray();
        }

        /// <summary>
        /// Gets the time series.
        /// </summary>
        public TimeSeriesBase<TValue> TimeSeries { get; }

        /// <summary>
        /// Gets the saved data samples.
        /// </summary>
        public IReadOnlyList<SavedDataSample<TValue>> DataSamples { get; }
    }
}
