/*
 * Context handed to configuration-version validators. It exposes the entity store, the model
 * metadata and a progress reporter, and it collects the errors that validators report into one
 * collection, which the owning assembly reads through the internal Errors property.
 */
using System.Collections.ObjectModel;
using FendaVia.Em2s.Metadata;

namespace FendaVia.Em2s.Configuration
{
    internal sealed class ConfigurationVersionValidationContext : IConfigurationVersionValidationContext
    {
        private readonly IConfigurationApplication application;

        public ConfigurationVersionValidationContext(
            IConfigurationApplication application,
            ReadOnlyEntitySet entityStore, IProgress progress)
        {
            ValidationHelper.IsNotNull(application, nameof(application));
            ValidationHelper.AllItemsAreNotNull(entityStore, nameof(entityStore));
            ValidationHelper.IsNotNull(progress, nameof(progress));

            this.application = application;

            this.EntityStore = entityStore;
            this.Progress = progress;
            this.Errors = new Collection<ObjectValidationError>();
        }

        public ReadOnlyEntitySet EntityStore { get; }

        public IModelMetadata ModelMetadata
        {
            // Read from the application on each access rather than captured in the constructor.
            get { return this.application.Model; }
        }

        public IProgress Progress { get; }

        internal Collection<ObjectValidationError> Errors { get; }

        public void AddError(ObjectValidationError error)
        {
            this.Errors.Add(error);
        }

        public object TryGetService(Type serviceType)
        {
            // Service lookup goes to the application through a cast, so an application that does
            // not implement IServiceProvider makes this cast throw InvalidCastException.
            return ((IServiceProvider) this.application).TryGetService(serviceType);
        }
    }
}
