using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// The result of deleting data samples from several time series.
    /// </summary>
    public sealed class DeletedDataSamplesResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeletedDataSamplesResult"/> class.
        /// </summary>
        /// <param name="timeSeries">The result of each time series, in the order the time series were given.</param>
        public DeletedDataSamplesResult(IEnumerable<DeletedTimeSeriesDataSamplesResult> timeSeries)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

            TimeSeries = timeSeries.ToArray();
        }

        /// <summary>
        /// Gets the result of each time series.
        /// </summary>
        public IReadOnlyList<DeletedTimeSeriesDataSamplesResult> TimeSeries { get; }
    }
}
