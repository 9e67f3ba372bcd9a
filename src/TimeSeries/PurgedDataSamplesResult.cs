using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents the result of a purge.
    /// </summary>
    public sealed class PurgedDataSamplesResult
    {
        private ReadOnlyCollection<PurgedTimeSeriesDataSamplesResult> timeSeriesCollection;

        /// <summary>
        /// Initializes a new instance of the <see cref="PurgedDataSamplesResult"/> class.
        /// </summary>
        /// <param name="timeSeries">The time series.</param>
        /// <exception cref="ArgumentNullException"><paramref name="timeSeries"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">The <paramref name="timeSeries"/> contains one or more elements that are <see langword="null"/>.</exception>
        public PurgedDataSamplesResult(IEnumerable<PurgedTimeSeriesDataSamplesResult> timeSeries)
        {
            // Rejects a null sequence or null items, then copies into an array so later changes to
            // the source do not show here.
            timeSeries.AllItemsAreNotNull(nameof(timeSeries));
            timeSeriesCollection = new ReadOnlyCollection<PurgedTimeSeriesDataSamplesResult>(timeSeries.ToArray());
        }

        /// <summary>
        /// Gets the time series.
        /// </summary>
        /// <value>The time series.</value>
        public ReadOnlyCollection<PurgedTimeSeriesDataSamplesResult> TimeSeries => timeSeriesCollection;
    }
}
