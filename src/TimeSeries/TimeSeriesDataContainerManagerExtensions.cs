/*
 * Adds a shortcut that fetches the container named as the default in the time series configuration
 * section, passing the cancellation token through to GetAsync.
 */
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s.TimeSeries.DataContainers;
namespace FendaVia.Em2s.TimeSeries
{
    public static class TimeSeriesDataContainerManagerExtensions
    {
		public static Task<TimeSeriesDataContainer> GetDefaultAsync(this ITimeSeriesDataContainerManager manager, CancellationToken cancellationToken = default(CancellationToken))
		{
			ValidationHelper.IsNotNull(manager, "manager");

			return manager.GetAsync(TimeSeriesSection.GetSection().DefaultContainerName, cancellationToken);
		}
    }
}
