#pragma warning disable CA1062
namespace FendaVia.Em2s.TimeSeries
{
    using System;
    using Microsoft.Extensions.Options;
    using FendaVia.Em2s.Execution;

    /// <summary>
    ///     Provides extension methods for <see cref="IServiceCollection"/> to create and configure <see cref="ITimeSeriesManager"/>.
    /// </summary>
    public static class TimeSeriesServiceCollectionExtensions
    {
        /// <summary>
        ///     Adds and configure the time series manager.
        /// </summary>
        /// <param name="configuration">The configuration of services to register.</param>
        /// <returns>A service registration for further configurations.</returns>
        public static ITimeSeriesManagerBuilder AddTimeSeriesManager(this IEntityStoreServiceRegistration configuration) =>
            configuration.AddTimeSeriesManager<TimeSeriesManager>();

        internal static ITimeSeriesManagerBuilder AddTimeSeriesManager<T>(this IEntityStoreServiceRegistration configuration)
            where T : ITimeSeriesManager
        {
            ValidationHelper.IsNotNull(configuration, nameof(configuration));

            configuration.RegisterEntityStoreService<ITimeSeriesManager, T>();
            // This is the same container contract that the forecast data manager registers.
            configuration.RegisterEntityStoreService<ITimeSeriesDataContainerManager, TimeSeriesDataContainerManager>();
            configuration.RegisterEntityStoreService<ITimeSeriesRepositoryManager, MemoryTimeSeriesRepositoryManager>();

            return new TimeSeriesManagerBuilder(configuration);
        }

        /// <summary>
        ///     Configures the time series manager options using delegated configuration method.
        /// </summary>
        /// <param name="builder">The service registration builder for the time series manager that needs to be configured.</param>
        /// <param name="configureOptions">The configuration method.</param>
        /// <returns>A reference on the service registration builder.</returns>
        public static ITimeSeriesManagerBuilder Configure(this ITimeSeriesManagerBuilder builder, Action<TimeSeriesManagerOptions> configureOptions)
        {
            // Null arguments are rejected, but no parameter name is passed to the checks.
            ValidationHelper.IsNotNull(builder, null);
            ValidationHelper.IsNotNull(configureOptions, null);

            // The options are registered as a single instance built from the delegate, so the
            // delegate is handled when Configure is called. Calling Configure again registers a
            // second IOptions entry and does not merge with the first.
            builder.RegisterEntityStoreService<IOptions<TimeSeriesManagerOptions>>(DelegateConfigurableOptions.From<TimeSeriesManagerOptions>(configureOptions));
            return builder;
        }

        /// <summary>
        /// A pass-through wrapper that lets Configure and other extensions target the time series
        /// manager while still registering into the underlying configuration.
        /// </summary>
        private sealed class TimeSeriesManagerBuilder : ITimeSeriesManagerBuilder
        {
            private readonly IEntityStoreServiceRegistration configuration;

            public TimeSeriesManagerBuilder(IEntityStoreServiceRegistration configuration)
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
                this.configuration.RegisterEntityStoreService(contractType, instance);
            }

            #endregion
        }
    }
}
