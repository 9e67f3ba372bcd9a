using System;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Entities;

namespace FendaVia.Em2s;

/// <summary>
/// Representa um mapeamento de uma entidade para uma attached entity
/// </summary>
/// <typeparam name="TEntity"></typeparam>
[DataContract(Name = "AttachedEntityMappingOf{0}", Namespace = Em2sConstants.Em2sXmlNamespace)]
[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.AttachedEntity))]
[TechnicalEntity]
public class AttachedEntityMapping<TEntity> : AttachedEntityMapping, IAttachedEntityMappingInternal
    where TEntity : EntityBase
{
    public AttachedEntityMapping()
    {
        // A new mapping starts with an empty reference, so AttachedEntityId is null until an
        // entity is set.
        EntityReference = new EntityReference<TEntity>();
    }

    public override Guid? AttachedEntityId => EntityReference.Id;

    /// <summary>
    /// The reference is exposed under the contract name "Entity", matching the public property.
    /// </summary>
    [ConfigurationPersistable]
    [DataMember(Name = nameof(Entity))]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.EntityReference))]
    private EntityReference<TEntity> EntityReference { get; set; }

    /// <summary>
    /// Obtains the runtime instance of the TEntity mapping
    /// Use an <see cref="IEntityService"/> to navigate from the <see cref="OwnerEntity"/> to the <see cref="AttachedEntity"/>
    /// </summary>
    public TEntity Entity
    {
        get => EntityReference.Instance;
        set => EntityReference.Instance = value;
    }

    /// <summary>
    /// Gets the attached entity (Same as <see cref="Entity"/>, but hiding the generic type parameter for use out of {TEntity}
    /// </summary>
    public EntityBase AttachedEntity => Entity;
}
