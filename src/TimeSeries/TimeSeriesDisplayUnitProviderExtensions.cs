using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents a set of <see cref="ITimeSeriesDisplayUnitProvider"/> extensions.
    /// </summary>
    public static class TimeSeriesDisplayUnitProviderExtensions
    {
        /// <summary>
        /// Adds a <see cref="ITimeSeriesDisplayUnitProvider"/> to the service implementation collection.
        /// </summary>
        /// <typeparam name="T">Represents the type that has the responsibility for providing display unit conversion rules/strategies.</typeparam>
        /// <param name="services">The service collection.</param>
        /// <returns>Returns the service collection with the <see cref="ITimeSeriesDisplayUnitProvider"/> implementation.</returns>
        public static IServiceCollection AddTimeSeriesDisplayUnitProvider<T>(this IServiceCollection services) where T : class, ITimeSeriesDisplayUnitProvider
        {
            // Transient lifetime gives a new provider instance for every resolution; calling this
            // more than once registers several providers.
            ServiceCollectionServiceExtensions.AddTransient<ITimeSeriesDisplayUnitProvider, T>(services);

            return services;
        }
    }
}
