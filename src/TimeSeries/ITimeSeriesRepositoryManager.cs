namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Provides access to the raw time series repositories.
    /// </summary>
    public interface ITimeSeriesRepositoryManager
    {
        /// <summary>
        /// Gets the raw time series repository for the provided time series.
        /// <para><strong>Reserved for internal use but could be /!\ EXPERIMENTAL /!\ and temporarily used in some cases.</strong></para>
        /// </summary>
        /// <typeparam name="TValue">Value type.</typeparam>
        /// <param name="timeSeries">Time series to read.</param>
        /// <returns>Repository for the provided <paramref name="timeSeries"/>.</returns>
        ITimeSeriesRepository<TValue> GetRepository<TValue>(TimeSeriesBase<TValue> timeSeries);
    }
}
