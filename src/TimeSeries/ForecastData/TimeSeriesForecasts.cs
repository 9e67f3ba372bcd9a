using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.TimeSeries.ForecastData
{
    /// <summary>
    /// The forecasts of a time series.
    /// </summary>
    public sealed class TimeSeriesForecasts
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSeriesForecasts"/> class.
        /// </summary>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="forecasts">The forecasts.</param>
        public TimeSeriesForecasts(TimeSeriesBase timeSeries, IEnumerable<Forecast> forecasts)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.IsNotNull(forecasts, nameof(forecasts));

            TimeSeries = timeSeries;
            Forecasts = forecasts.ToArray();
        }

        /// <summary>
        /// Gets the time series.
        /// </summary>
        public TimeSeriesBase TimeSeries { get; }

        /// <summary>
        /// Gets the forecasts.
        /// </summary>
        public IReadOnlyList<Forecast> Forecasts { get; }
    }
}
