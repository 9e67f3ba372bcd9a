/*
 * Completes and extends entities from three registries keyed by entity type. A key matches when it
 * is assignable from the entity's runtime type, so registrations on a base type or interface also
 * apply to derived types. CompleteAttachedProperties makes sure each registered attached property
 * type is present on an entity, creates the missing ones and binds all of them to that entity.
 * ExtendEntities does the same and then asks the configuration repository to attach the registered
 * entities and scalar time series. A registration's action runs only when attaching succeeds.
 */
namespace FendaVia.Em2s;

using System.Collections.ObjectModel;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

internal abstract class EntityExtensionServiceBase : IEntityExtensionService
{
    /// <summary>
    /// The registries are stored by reference, so entries added later to the supplied dictionaries
    /// affect later lookups.
    /// </summary>
    protected readonly AttachedPropertyRegistrations AttachedPropertiesRegistrations;
    protected readonly AttachedEntityRegistrations AttachedEntitiesRegistrations;
    protected readonly AttachedScalarTimeSeriesRegistrations AttachedScalarTimeSeriesRegistrations;

    /// <summary>
    /// This path starts with three empty registries, so nothing is attached until entries are added
    /// to these fields.
    /// </summary>
    protected EntityExtensionServiceBase()
        : this(new AttachedPropertyRegistrations(), new AttachedEntityRegistrations(), new AttachedScalarTimeSeriesRegistrations())
    {
    }

    protected EntityExtensionServiceBase(
        AttachedPropertyRegistrations attachedPropertiesRegistrations,
        AttachedEntityRegistrations attachedEntitiesRegistrations,
        AttachedScalarTimeSeriesRegistrations attachedScalarTimeSeriesRegistrations)
    {
        // Null registries are rejected here because every lookup method enumerates them without
        // further checks.
        ValidationHelper.IsNotNull(attachedPropertiesRegistrations, nameof(attachedPropertiesRegistrations));
        ValidationHelper.IsNotNull(attachedEntitiesRegistrations, nameof(attachedEntitiesRegistrations));
        ValidationHelper.IsNotNull(attachedScalarTimeSeriesRegistrations, nameof(attachedScalarTimeSeriesRegistrations));

        AttachedPropertiesRegistrations = attachedPropertiesRegistrations;
        AttachedEntitiesRegistrations = attachedEntitiesRegistrations;
        AttachedScalarTimeSeriesRegistrations = attachedScalarTimeSeriesRegistrations;
    }

    /// <summary>
    /// Each element is completed in place and must implement IAttachableEntity, or the cast in the
    /// private overload throws.
    /// </summary>
    public void CompleteAttachedProperties(IEntityBase[] entities)
    {
        ValidationHelper.IsNotNull(entities, nameof(entities));

        foreach (var entity in entities)
        {
            this.CompleteAttachedProperties(entity);
        }
    }
    
    public void ExtendEntities(IConfigurationRepository configurationRepository, IEntityBase[] entities)
    {
        ValidationHelper.IsNotNull(entities, nameof(entities));
        
        foreach (var entity in entities)
        {
            var attachableEntity = (IAttachableEntity) entity;
            // Null slots are dropped, and the list is a copy, so the additions below don't touch
            // the entity's collection until it is replaced.
            var attachedPropertiesSource = attachableEntity.AttachedProperties
                .Where(static i => i != null)
                .ToList();
            var newTypes = this.GetAttachedTypes(entity.GetType());
            
            foreach (var newType in newTypes)
            {
                // A type is created only if no existing property has exactly that runtime type; an
                // instance of a subclass does not count. Example: registrations yield [A, B] and
                // the entity holds [A], so only B is created.
                if (attachedPropertiesSource.All(o => o.GetType() != newType))
                {
                    // Activator.CreateInstance needs a parameterless constructor on the registered
                    // type.
                    var attachedProperty = (AttachedProperty)Activator.CreateInstance(newType);
                    attachedPropertiesSource.Add(attachedProperty);
                    
                    attachedProperty.SetEntity(entity);
                }
            }

            // Every property, including those already present, is rebound to this entity.
            attachedPropertiesSource
                .Where(static a => a != null)
                .ForEach(a => a.SetEntity(entity));
            
            // Assigning a new collection publishes the completed list; the entity's previous
            // collection object is not modified by this code.
            attachableEntity.AttachedProperties = new Collection<AttachedProperty>(attachedPropertiesSource);

            // Runs after the attached properties are in place. The entity is cast to EntityBase,
            // which throws for other IEntityBase implementations.
            foreach (var attachedEntityConfiguration in this.GetAttachedEntityConfigurations(entity.GetType()))
            {
                if (configurationRepository.TryAttachEntity((EntityBase)entity, attachedEntityConfiguration.AttachedEntityType, attachedEntityConfiguration.Tag, out var attachedEntity))
                {
                    attachedEntityConfiguration.ConfigurationAction?.Invoke(new AttachedEntityConfigurationContext<EntityBase>(attachedEntity, configurationRepository));
                }
            }

            // Scalar time series are attached by tag only; DefaultQuantity is not read here.
            foreach (var attachedScalarTimeSeriesConfiguration in this.GetAttachedScalarTimeSeriesConfigurations(entity.GetType()))
            {
                if (configurationRepository.TryAttachScalarTimeSeries((EntityBase)entity, attachedScalarTimeSeriesConfiguration.Tag, out var attachedEntity))
                {
                    attachedScalarTimeSeriesConfiguration.ConfigurationAction?.Invoke(new AttachedEntityConfigurationContext<ScalarTimeSeries>(attachedEntity, configurationRepository));
                }
            }
        }
    }

    /// <summary>
    /// Includes types registered on the entity type's base types and interfaces, each listed once.
    /// </summary>
    public IReadOnlyCollection<Type> GetAttachedPropertiesTypes(Type entityType)
    {
        return this.GetAttachedTypes(entityType);
    }
    
    /// <summary>
    /// Repeats the completion steps of ExtendEntities without using the configuration repository.
    /// </summary>
    private void CompleteAttachedProperties(IEntityBase entity)
    {
        var attachableEntity = (IAttachableEntity) entity;
        var attachedPropertiesSource = attachableEntity.AttachedProperties
            .Where(static i => i != null)
            .ToList();
        var newTypes = this.GetAttachedTypes(entity.GetType());

        foreach (var newType in newTypes)
        {
            if (!attachedPropertiesSource.Any(o => o.GetType() == newType))
            {
                var attachedProperty = (AttachedProperty)Activator.CreateInstance(newType);
                attachedPropertiesSource.Add(attachedProperty);
                
                attachedProperty.SetEntity(entity);
            }
        }

        attachedPropertiesSource
            .Where(static a => a != null)
            .ForEach(a => a.SetEntity(entity));
        
        attachableEntity.AttachedProperties = new Collection<AttachedProperty>(attachedPropertiesSource);
    }

    /// <summary>
    /// Distinct removes a type registered under several matching keys. Example: A registered for
    /// both a base class and its subclass yields A once.
    /// </summary>
    private Type[] GetAttachedTypes(Type entityType)
    {
        return this.AttachedPropertiesRegistrations
            .Where(t => t.Key.IsAssignableFrom(entityType))
            .SelectMany(t => t.Value)
            .Distinct()
            .ToArray();
    }

    /// <summary>
    /// Configurations listed under more than one matching key are returned once, so their actions
    /// don't run twice.
    /// </summary>
    private BaseAttachedEntityRegistrationConfiguration[] GetAttachedEntityConfigurations(Type entityType)
    {
        return this.AttachedEntitiesRegistrations
            .Where(t => t.Key.IsAssignableFrom(entityType))
            .SelectMany(t => t.Value)
            .Distinct()
            .ToArray();
    }

    private AttachedScalarTimeSeriesRegistrationConfiguration[] GetAttachedScalarTimeSeriesConfigurations(Type entityType)
    {
        return this.AttachedScalarTimeSeriesRegistrations
            .Where(t => t.Key.IsAssignableFrom(entityType))
            .SelectMany(t => t.Value)
            .Distinct()
            .ToArray();
    }
}
