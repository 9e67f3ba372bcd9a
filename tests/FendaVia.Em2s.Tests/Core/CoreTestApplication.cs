/*
 * Gives entity validation a model built from the given types. Every other member returns null, so
 * only code that reads Model can run against it.
 */
using System.Collections.ObjectModel;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Metadata;

namespace FendaVia.Em2s.Tests.Core
{
    /// <summary>
    /// The part of a configuration application that entity validation reads: its model.
    /// </summary>
    internal sealed class CoreTestApplication : IConfigurationApplication
    {
        public CoreTestApplication(params Type[] types)
        {
            this.Model = new ModelMetadata(types, false);
        }

        public IModelMetadata Model { get; }

        public IConfigurationVersionManager VersionManager => null;

        public IConfigurationRepositoriesFactory RepositoriesFactory => null;

        public ReadOnlyCollection<ApplicationModuleInfo> Modules => null;

        public SiteApplication Site => null;

        public Version Version => null;

        /// <summary>
        /// Every service lookup finds nothing.
        /// </summary>
        public object TryGetService(Type serviceType) => null;
    }
}
