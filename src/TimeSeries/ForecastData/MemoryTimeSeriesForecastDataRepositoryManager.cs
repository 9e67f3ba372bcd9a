namespace FendaVia.Em2s.TimeSeries.ForecastData
{
    /// <summary>
    /// Gives the in-memory forecast repositories of time series: one per value type, shared by
    /// the whole process, so every manager reads and writes the same forecasts.
    /// </summary>
    public sealed class MemoryTimeSeriesForecastDataRepositoryManager : ITimeSeriesForecastDataRepositoryManager
    {
        /// <summary>
        /// Gets the forecast repository of a time series: the in-memory repository of its value
        /// type.
        /// </summary>
        /// <typeparam name="TValue">The type of the values.</typeparam>
        /// <param name="timeSeries">The time series.</param>
        /// <returns>The repository shared by every time series of the value type.</returns>
        public ITimeSeriesForecastDataRepository<TValue> GetRepository<TValue>(TimeSeriesBase<TValue> timeSeries)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

            return MemoryTimeSeriesForecastDataRepository<TValue>.Instance;
        }
    }
}
