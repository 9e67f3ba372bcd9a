using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Defines the purge service.
    /// </summary>
    public interface ITimeSeriesPurgeService
    {
        /// <summary>
        /// Purges all series with respect to the '<see cref="PurgeOptions.OlderDiscardEntryThreshold"/>' option.
        /// </summary>
        /// <param name="options">Purge operation options.</param>
        /// <returns>The purge operation result.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="options"/> is null.</exception>
        PurgedDataSamplesResult Purge(PurgeOptions options);
    }
}
