using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s.TimeSeries.DataContainers;

namespace FendaVia.Em2s.TimeSeries.ForecastData
{
    /// <summary>
    /// Stores the forecasts of time series, whatever the type of their values. The methods
    /// taking several time series return one result per time series, in the given order.
    /// </summary>
    public interface ITimeSeriesForecastDataRepository
    {
        /// <summary>
        /// Gets the forecasts of time series made in the interval of a query, in ascending time
        /// order.
        /// </summary>
        /// <param name="dataContainer">The data container.</param>
        /// <param name="timeSeries">The time series.</param>
        /// <param name="query">The query.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task whose result is the forecasts of each time series.</returns>
        Task<IReadOnlyList<TimeSeriesForecasts>> GetForecastsAsync(TimeSeriesDataContainer dataContainer,
            IReadOnlyList<TimeSeriesBase> timeSeries, ForecastIntervalQuery query, CancellationToken cancellationToken = default);
    }
}
