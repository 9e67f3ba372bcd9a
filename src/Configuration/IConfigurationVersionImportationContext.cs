/*
 * Gives an importer what it works against. It can read the current entities and add new ones, or
 * record that a type has no entities. It can also report errors and progress, and point a
 * reference held by one entity at a target entity identified by its Guid.
 */
using System;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Configuration
{
    public interface IConfigurationVersionImportationContext : IServiceProvider
    {
        ReadOnlyCollection<EntityBase> Entities { get; }

        void AddNoEntity(Type type);

        void AddEntity(EntityBase entity);

        void AddError(ConfigurationVersionImportationError error);

        IProgress Progress { get; }

        void ResolveEntityReferenceTo(EntityBase fromEntity, IEntityReference fromReference, Guid toReferenceId);
    }
}
