/*
 * Extends entities with attached properties. It lists the attached property types for an entity
 * type, extends entities using a repository, and completes their attached properties.
 */
using FendaVia.Em2s.Configuration;
using System;
using System.Collections.Generic;

namespace FendaVia.Em2s
{
    public interface IEntityExtensionService
    {
        IReadOnlyCollection<Type> GetAttachedPropertiesTypes(Type entityType);

        void ExtendEntities(IConfigurationRepository configurationRepository, IEntityBase[] entities);

        void CompleteAttachedProperties(IEntityBase[] entities);
    }
}
