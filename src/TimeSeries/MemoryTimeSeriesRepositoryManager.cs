namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Gives the in-memory repositories of time series: one per value type, shared by the whole
    /// process, so every manager reads and writes the same data samples.
    /// </summary>
    public sealed class MemoryTimeSeriesRepositoryManager : ITimeSeriesRepositoryManager
    {
        /// <summary>
        /// Gets the repository of a time series: the in-memory repository of its value type.
        /// </summary>
        /// <typeparam name="TValue">The type of the values.</typeparam>
        /// <param name="timeSeries">The time series.</param>
        /// <returns>The repository shared by every time series of the value type.</returns>
        public ITimeSeriesRepository<TValue> GetRepository<TValue>(TimeSeriesBase<TValue> timeSeries)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

            return MemoryTimeSeriesRepository<TValue>.Instance;
        }
    }
}
