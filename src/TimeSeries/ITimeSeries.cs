using System;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s.TimeSeries.DataContainers;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// A time series as the time series stores see it, whatever the type of its values.
    /// </summary>
    public interface ITimeSeries : IEntityBase
    {
        /// <summary>
        /// Gets the time up to which the data samples of the time series are locked, in the given
        /// data container.
        /// </summary>
        /// <param name="container">The data container, or <see langword="null"/> for the default one.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task whose result is the lock time, or <see langword="null"/> if the data samples are not locked.</returns>
        Task<DateTime?> GetLockTimeAsync(TimeSeriesDataContainer container, CancellationToken cancellationToken = default);
    }
}
