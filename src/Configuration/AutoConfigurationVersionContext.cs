/*
 * Gives an auto-configuration step one view of a version's entities and keeps the in-memory entity
 * set and the repository in step. Each add, update and delete first works on the set and then
 * passes the same entity to the repository, so the two only drift apart when a call throws.
 * Service lookups are handed to the application.
 */
using System;

namespace FendaVia.Em2s.Configuration
{
    internal sealed class AutoConfigurationVersionContext : IAutoConfigurationVersionContext, IServiceProvider
    {
        private readonly IConfigurationApplication application;
        private readonly IConfigurationRepository repository;
        private readonly IProgress progress;

        internal AutoConfigurationVersionContext(IConfigurationApplication application, ReadOnlyEntitySet entities, IConfigurationRepository repository, IProgress progress)
        {
            ValidationHelper.IsNotNull(application, nameof(application));
            // The entity set is checked item by item for null entries.
            ValidationHelper.AllItemsAreNotNull(entities, nameof(entities));
            ValidationHelper.IsNotNull(repository, nameof(repository));
            ValidationHelper.IsNotNull(progress, nameof(progress));

            this.application = application;
            this.Entities = entities;
            this.repository = repository;
            this.progress = progress;
        }

        public ReadOnlyEntitySet Entities { get; }

        public IProgress Progress
        {
            get { return progress; }
        }

        public void AddEntity(EntityBase entity)
        {
            ValidationHelper.IsNotNull(entity, nameof(entity));

            this.Entities.Add(entity);
            repository.Add(entity);
        }

        public void DeleteEntity(EntityBase entity)
        {
            ValidationHelper.IsNotNull(entity, nameof(entity));

            // Remove doubles as the existence check: an entity that is not in the set throws
            // before the repository sees the delete.
            if (!this.Entities.Remove(entity))
            {
                throw new InvalidOperationException(StringHelper.FormatCurrentCulture(ConfigurationResources.EntityDoesNotExist, entity.Name, entity.Id));
            }

            this.repository.Delete(entity);
        }

        public object TryGetService(Type serviceType)
        {
            // Casts the application to the service provider interface; if the application does not
            // implement it, the cast throws InvalidCastException.
            return ((IServiceProvider)this.application).TryGetService(serviceType);
        }

        public void UpdateEntity(EntityBase entity)
        {
            ValidationHelper.IsNotNull(entity, nameof(entity));

            // Only entities already in the set can be updated; any other entity throws with its
            // name and id.
            if (!this.Entities.Contains(entity))
            {
                throw new InvalidOperationException(StringHelper.FormatCurrentCulture(ConfigurationResources.EntityDoesNotExist, entity.Name, entity.Id));
            }

            this.repository.Update(entity);
        }
    }
}
