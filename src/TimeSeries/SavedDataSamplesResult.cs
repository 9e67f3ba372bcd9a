using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// The result of saving the data samples of several time series.
    /// </summary>
    /// <typeparam name="TValue">The type of the values.</typeparam>
    public sealed class SavedDataSamplesResult<TValue>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SavedDataSamplesResult{TValue}"/> class.
        /// </summary>
        /// <param name="timeSeries">The saved data samples of each time series, in the order the time series were given.</param>
        public SavedDataSamplesResult(IEnumerable<SavedTimeSeriesDataSamples<TValue>> timeSeries)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

            TimeSeries = timeSeries.ToArray();
        }

        /// <summary>
        /// Gets the saved data samples of each time series.
        /// </summary>
        public IReadOnlyList<SavedTimeSeriesDataSamples<TValue>> TimeSeries { get; }
    }
}
