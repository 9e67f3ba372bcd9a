using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Tests.Configuration
{
    /// <summary>
    /// A module that registers the test singleton and auto-configurator, and keeps the application it was started in.
    /// </summary>
    public class ConfigurationTestModule : IConfigurationApplicationModule
    {
        public IConfigurationApplication StartedIn { get; private set; }

        public void Initialize(EntityApplicationModuleInitializationContext context)
        {
        }

        public void Setup(ConfigurationApplicationModuleSetup setup)
        {
            setup.RegisterSingletonEntity<ConfigurationTestSingleton>();
            setup.RegisterAutoConfigurator<ConfigurationTestAutoConfigurator>();
        }

        public void Started(IConfigurationApplicationModuleStartedContext context)
        {
            StartedIn = context.Application;
        }
    }
}
