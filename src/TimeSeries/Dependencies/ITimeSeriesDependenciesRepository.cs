/*
 * Declares asynchronous storage of the dependency links between time series, keyed by time series
 * identifier, with operations to delete, read in both directions and replace them; implementations
 * must be disposed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FendaVia.Em2s.TimeSeries.Dependencies
{
    public interface ITimeSeriesDependenciesRepository : IDisposable
    {
        Task DeleteTimeSeriesDependenciesAsync(Guid timeSeriesId, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// Predecessors and successors come back as identifiers only.
        /// </summary>
        Task<IReadOnlyCollection<Guid>> GetPredecessorsIdentifiersAsync(Guid timeSeriesId, System.Threading.CancellationToken cancellationToken = default);
        Task<IReadOnlyCollection<Guid>> GetSuccessorsIdentifiersAsync(Guid timeSeriesId, System.Threading.CancellationToken cancellationToken = default);
        Task UpdateTimeSeriesDependencies(Guid timeSeriesId, IEnumerable<Guid> dependenciesId, System.Threading.CancellationToken cancellationToken = default);
    }
}
