/*
 * Registers the configuration-version manager on a service registration and returns a builder for
 * registering more services. The builder keeps the IServiceRegistration it was created from, so
 * every registration made through it lands in that same registration, next to the manager added
 * here.
 */
namespace FendaVia.Em2s.Configuration
{
    public static class ConfigurationApplicationServiceCollectionExtensions
    {
        public static IConfigurationApplicationBuilder AddEm2sConfigurationCore(this IServiceRegistration configuration)
        {
            ValidationHelper.IsNotNull(configuration, "configuration");

            // Maps the IConfigurationVersionManager contract to ConfigurationVersionManager before
            // the builder is returned, so the manager is registered even if the caller never uses
            // the builder.
            configuration.RegisterService(typeof(IConfigurationVersionManager), typeof(ConfigurationVersionManager));

            return new ConfigurationApplicationBuilder(configuration);
        }

        private sealed class ConfigurationApplicationBuilder : IConfigurationApplicationBuilder
        {
            private readonly IServiceRegistration configuration;
            public ConfigurationApplicationBuilder(IServiceRegistration configuration)
            {
                ValidationHelper.IsNotNull(configuration, nameof(configuration));

                this.configuration = configuration;
            }

            public void RegisterService(Type contractType, Type implementationType)
            {
                this.configuration.RegisterService(contractType, implementationType);
            }

            public void RegisterService(Type contractType, object instance)
            {
                this.configuration.RegisterService(contractType, instance);
            }
        }
    }
}
