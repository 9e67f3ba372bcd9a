using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s.TimeSeries.DataContainers;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Gives the data containers of the in-memory time series store: there is one, named
    /// "Default", with the identifier 1.
    /// </summary>
    public sealed class TimeSeriesDataContainerManager : ITimeSeriesDataContainerManager
    {
        /// <summary>
        /// The single data container, shared by every instance.
        /// </summary>
        private static readonly TimeSeriesDataContainer defaultContainer = new TimeSeriesDataContainer(1, "Default");

        /// <summary>
        /// Gets a data container by its name.
        /// </summary>
        /// <param name="name">The name of the data container; only "Default" exists.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task whose result is the data container.</returns>
        /// <exception cref="ArgumentException">No data container has this name.</exception>
        public Task<TimeSeriesDataContainer> GetAsync(string name, CancellationToken cancellationToken = default)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));
            cancellationToken.ThrowIfCancellationRequested();

            if (!string.Equals(name, defaultContainer.Name, StringComparison.Ordinal))
            {
                throw new ArgumentException(
                    string.Format(CultureInfo.InvariantCulture, "There is no time series data container named '{0}'; the only one is '{1}'.", name, defaultContainer.Name),
                    nameof(name));
            }

            return Task.FromResult(defaultContainer);
        }
    }
}
