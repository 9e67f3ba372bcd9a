/*
 * A module of the configuration application: Setup receives its setup object, and Started receives
 * a context that gives access to the application.
 */
using FendaVia.Em2s;

namespace FendaVia.Em2s.Configuration
{
    public interface IConfigurationApplicationModule : IApplicationModule
    {
        void Setup(ConfigurationApplicationModuleSetup setup);

        void Started(IConfigurationApplicationModuleStartedContext context);
    }
}
