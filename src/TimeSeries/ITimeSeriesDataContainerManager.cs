using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s.TimeSeries.DataContainers;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Gives the data containers, the places where the data samples of time series are kept.
    /// </summary>
    public interface ITimeSeriesDataContainerManager
    {
        /// <summary>
        /// Gets a data container by its name.
        /// </summary>
        /// <param name="name">The name of the data container.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task whose result is the data container.</returns>
        Task<TimeSeriesDataContainer> GetAsync(string name, CancellationToken cancellationToken = default);
    }
}
