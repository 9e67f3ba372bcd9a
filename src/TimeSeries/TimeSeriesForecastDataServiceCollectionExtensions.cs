/*
 * Registers the forecast data manager and its supporting services on an entity store registration,
 * then returns a builder that forwards further registrations to that same registration. The public
 * overload fixes the manager to TimeSeriesForecastDataManager, while the internal generic overload
 * accepts any ITimeSeriesForecastDataManager implementation. The data container manager and the
 * in-memory forecast repository manager are registered the same way in every case.
 */
#pragma warning disable CA1062
namespace FendaVia.Em2s.TimeSeries;

using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries.ForecastData;

/// <summary>
/// Provides extension methods for <see cref="IServiceCollection"/> to create and configure <see cref="ITimeSeriesForecastDataManager"/>.
/// </summary>
public static class TimeSeriesForecastDataServiceCollectionExtensions
{
    /// <summary>
    /// Adds and configure the time series forecast data manager..
    /// </summary>
    /// <param name="configuration">The configuration of services to register.</param>
    /// <returns>A service registration for further configurations.</returns>
    public static ITimeSeriesForecastDataManagerBuilder AddTimeSeriesForecastDataManager(this IEntityStoreServiceRegistration configuration) =>
        configuration.AddTimeSeriesForecastDataManager<TimeSeriesForecastDataManager>();

    /// <summary>
    /// Only the manager implementation varies through T; the other two registrations are fixed.
    /// </summary>
    internal static ITimeSeriesForecastDataManagerBuilder AddTimeSeriesForecastDataManager<T>(this IEntityStoreServiceRegistration configuration)
        where T : ITimeSeriesForecastDataManager
    {
        // The public overload calls this as an extension method, which does not throw on a null
        // receiver, so a null configuration is caught here.
        ValidationHelper.IsNotNull(configuration, nameof(configuration));

        configuration.RegisterEntityStoreService<ITimeSeriesForecastDataManager, T>();
        // AddTimeSeriesManager registers this same contract and implementation, so using both adds
        // it twice; which registration wins depends on RegisterEntityStoreService.
        configuration.RegisterEntityStoreService<ITimeSeriesDataContainerManager, TimeSeriesDataContainerManager>();
        configuration.RegisterEntityStoreService<ITimeSeriesForecastDataRepositoryManager, MemoryTimeSeriesForecastDataRepositoryManager>();

        // The builder wraps the same configuration, so anything registered through it lands
        // alongside the services above.
        return new TimeSeriesForecastDataManagerBuilder(configuration);
    }

    /// <summary>
    /// Adds no behaviour of its own: both members hand their arguments unchanged to the wrapped
    /// registration.
    /// </summary>
    private sealed class TimeSeriesForecastDataManagerBuilder : ITimeSeriesForecastDataManagerBuilder
    {
        private readonly IEntityStoreServiceRegistration configuration;

        public TimeSeriesForecastDataManagerBuilder(IEntityStoreServiceRegistration configuration)
        {
            ValidationHelper.IsNotNull(configuration, nameof(configuration));

            this.configuration = configuration;
        }

        #region IEntityStoreServiceRegistration members

        /// <inheritdoc/>
        public void RegisterEntityStoreService(Type contractType, Type implementationType)
        {
            this.configuration.RegisterEntityStoreService(contractType, implementationType);
        }

        /// <inheritdoc/>
        public void RegisterEntityStoreService(Type contractType, object instance)
        {
            // This overload supplies an existing object for the contract instead of a type to
            // construct.
            this.configuration.RegisterEntityStoreService(contractType, instance);
        }

        #endregion
    }
}
