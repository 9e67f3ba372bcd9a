/*
 * Execution-side application: a site application instance with model metadata. It also exposes
 * module infos, the configuration version manager, the repositories factory, the execution manager
 * and the simulation manager.
 */
using FendaVia.Em2s.Configuration;
using System.Collections.ObjectModel;
using FendaVia.Em2s.Metadata;

namespace FendaVia.Em2s.Execution
{
    public interface IExecutionApplication : ISiteApplicationInstance, IMetadataApplication
    {
        ReadOnlyCollection<ApplicationModuleInfo> Modules { get; }

        IConfigurationVersionManager ConfigurationVersionManager { get; }
        IExecutionRepositoriesFactory RepositoriesFactory { get; }
        IExecutionManager ExecutionManager { get; }

        ISimulationManager SimulationManager { get; }
    }
}
