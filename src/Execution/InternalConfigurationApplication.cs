using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Metadata;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Represents a internal implemenation of <see cref="IConfigurationApplication"/> that delegate all calls to execution.
    /// It is used to be compatible with LegacyConfigurationVersionManager and other various legacy classes.
    /// </summary>
    internal class InternalConfigurationApplication : IConfigurationApplication
    {
        /// <summary>
        /// The execution application.
        /// </summary>
        private IExecutionApplication application;

        /// <summary>
        /// The configuration repositories factory.
        /// </summary>
        private IConfigurationRepositoriesFactory configurationRepositoriesFactory;

        /// <summary>
        /// Initializes a new instance of the InternalConfigurationApplication class.
        /// </summary>
        /// <param name="application">The execution application. null not allowed.</param>
        /// <param name="configurationRepositoriesFactory">The configuration repositories factory.</param>
        public InternalConfigurationApplication(IExecutionApplication application, IConfigurationRepositoriesFactory configurationRepositoriesFactory)
        {
            // The factory may be null and is returned as is from RepositoriesFactory; only the
            // application is required, because every other member delegates to it.
            ValidationHelper.IsNotNull(application, nameof(application));

            this.application = application;
            this.configurationRepositoriesFactory = configurationRepositoriesFactory;
        }

        /// <summary>
        /// Gets the site.
        /// </summary>
        public SiteApplication Site => this.application.Site;

        /// <summary>
        /// Gets the version manager.
        /// </summary>
        public IConfigurationVersionManager VersionManager => this.application.ConfigurationVersionManager;

        /// <summary>
        /// Gets the repositories factory.
        /// </summary>
        public IConfigurationRepositoriesFactory RepositoriesFactory => this.configurationRepositoriesFactory;

        /// <summary>
        /// Gets the version.
        /// </summary>
        public Version Version => this.application.Version;

        /// <summary>
        /// Gets the model.
        /// </summary>
        public IModelMetadata Model => this.application.Model;

        /// <summary>
        /// Gets the modules.
        /// </summary>
        public ReadOnlyCollection<ApplicationModuleInfo> Modules => this.application.Modules;

        /// <summary>
        /// Try to get the specified service from the specified service type.
        /// </summary>
        /// <param name="serviceType">The type of service to query.</param>
        /// <returns>The service. null if service is not registered.</returns>
        public object TryGetService(Type serviceType)
        {
            // Service lookups go straight to the execution application, so both applications see
            // the same registered services.
            return this.application.TryGetService(serviceType);
        }
    }
}
