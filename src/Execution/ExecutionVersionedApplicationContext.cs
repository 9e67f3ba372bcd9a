using System;
using System.Linq;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// The application context of the simulation that the execution manager has loaded, and of the
    /// configuration version that the simulation simulates; its services are those of the application.
    /// </summary>
    internal sealed class ExecutionVersionedApplicationContext : IVersionedApplicationContext
    {
        private readonly IExecutionApplication application;
        private readonly System.IServiceProvider serviceProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutionVersionedApplicationContext"/> class.
        /// </summary>
        /// <param name="application">The execution application.</param>
        /// <param name="serviceProvider">The services of the application.</param>
        public ExecutionVersionedApplicationContext(IExecutionApplication application, System.IServiceProvider serviceProvider)
        {
            ValidationHelper.IsNotNull(application, nameof(application));
            ValidationHelper.IsNotNull(serviceProvider, nameof(serviceProvider));

            this.application = application;
            this.serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Gets the configuration version of the loaded simulation; null when none is loaded.
        /// </summary>
        public ConfigurationVersion Version
        {
            get
            {
                Simulation simulation = this.Simulation;
                return simulation == null
                    ? null
                    : this.application.ConfigurationVersionManager.Get(new ConfigurationVersionCriteria { VersionId = simulation.VersionId }).SingleOrDefault();
            }
        }

        /// <summary>
        /// Gets the loaded simulation; null when none is loaded.
        /// </summary>
        public Simulation Simulation => this.application.ExecutionManager.ExecutionState.Simulation;

        /// <inheritdoc />
        public object GetService(Type serviceType)
        {
            return this.serviceProvider.GetService(serviceType);
        }
    }
}
