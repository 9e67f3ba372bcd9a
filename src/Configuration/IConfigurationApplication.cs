/*
 * A site application instance that handles configuration. It exposes its version manager, its
 * repository factory and a read-only list of its module infos.
 */
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Configuration
{
    public interface IConfigurationApplication : ISiteApplicationInstance
    {
        IConfigurationVersionManager VersionManager { get; }

        IConfigurationRepositoriesFactory RepositoriesFactory { get; }

        ReadOnlyCollection<ApplicationModuleInfo> Modules { get; }
    }
}
