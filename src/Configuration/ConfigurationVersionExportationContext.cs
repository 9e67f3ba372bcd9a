using System;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Configuration
{
    /// <summary>
    /// Holds what an exporter needs: the version, a read-only view of its entities, progress
    /// reporting and service lookup.
    /// </summary>
    internal sealed class ConfigurationVersionExportationContext : IConfigurationVersionExportationContext
    {
        readonly IServiceProvider serviceProvider;

        /// <summary>
        /// The version to export.
        /// </summary>
        readonly ConfigurationVersion version;

        /// <summary>
        /// Entities which must be exported.
        /// </summary>
        readonly ReadOnlyCollection<EntityBase> entities;

        /// <summary>
        /// Progress object to track progress.
        /// </summary>
        readonly IProgress progress;

        internal ConfigurationVersionExportationContext(IServiceProvider serviceProvider, ConfigurationVersion version,
            EntityBase[] entities, IProgress progress)
        {
            ValidationHelper.IsNotNull(serviceProvider, nameof(serviceProvider));
            ValidationHelper.IsNotNull(version, nameof(version));
            // The entities array is not checked for null here; ReadOnlyCollection throws if it is
            // null.
            ValidationHelper.IsNotNull(progress, nameof(progress));

            this.serviceProvider = serviceProvider;
            this.version = version;
            // The collection wraps the caller's array without copying it, so later changes to that
            // array show through Entities.
            this.entities = new ReadOnlyCollection<EntityBase>(entities);
            this.progress = progress;
        }

        /// <summary>
        /// Gets entities to exports.
        /// </summary>
        public ReadOnlyCollection<EntityBase> Entities { get { return this.entities; } }

        /// <summary>
        /// Gets the progress manager.
        /// </summary>
        public IProgress Progress { get { return this.progress; } }

        /// <summary>
        /// Gets the version that will be exported.
        /// </summary>
        public ConfigurationVersion Version { get { return this.version; } }

        /// <summary>
        /// Passes the lookup through to the service provider given to the constructor.
        /// </summary>
        public object TryGetService(Type serviceType)
        {
            return this.serviceProvider.TryGetService(serviceType);
        }
    }
}
