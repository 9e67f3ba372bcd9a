/*
 * Presents a bare service provider as the execution application that the time-series services ask
 * for. Only Site and TryGetService work: the first returns the default site, and the second looks
 * the type up in the provider. Every other member throws NotSupportedException, so a service that
 * reaches for them fails at once.
 */
using System.Collections.ObjectModel;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Metadata;

namespace FendaVia.Em2s.Tests.TimeSeries
{
    /// <summary>
    /// The execution application as the time-series services see it: its services, nothing else (the application itself is not built yet).
    /// </summary>
    internal sealed class TimeSeriesTestApplication : IExecutionApplication
    {
        private readonly System.IServiceProvider services;

        public TimeSeriesTestApplication(System.IServiceProvider services)
        {
            this.services = services;
        }

        public SiteApplication Site => SiteApplication.Default;

        /// <summary>
        /// Through the IServiceProvider contract, a type that is not registered gives null.
        /// </summary>
        public object TryGetService(Type serviceType) => services.GetService(serviceType);

        /// <summary>
        /// These members throw, so any use of the version, model, modules or managers surfaces as
        /// an error.
        /// </summary>
        public Version Version => throw new NotSupportedException();

        public IModelMetadata Model => throw new NotSupportedException();

        public ReadOnlyCollection<ApplicationModuleInfo> Modules => throw new NotSupportedException();

        public IConfigurationVersionManager ConfigurationVersionManager => throw new NotSupportedException();

        public IExecutionRepositoriesFactory RepositoriesFactory => throw new NotSupportedException();

        public IExecutionManager ExecutionManager => throw new NotSupportedException();

        public ISimulationManager SimulationManager => throw new NotSupportedException();
    }
}
