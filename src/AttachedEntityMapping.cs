using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s;

/// <summary>
/// Representa uma attached entity mapping básica sem interface IEntityService
/// </summary>
[DataContract(Name = "AttachedEntity", Namespace = Em2sConstants.Em2sXmlNamespace)]
[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.AttachedEntity))]
public abstract class AttachedEntityMapping : EntityBase, ITimeSeriesDependency
{
    protected AttachedEntityMapping()
    {
        // A reference always exists from construction, so the OwnerEntity setter never finds
        // OwnerEntityReference null.
        OwnerEntityReference = new EntityReference<EntityBase>();
    }

    /// <summary>
    /// Gets the id of the attached entity
    /// </summary>
    public abstract Guid? AttachedEntityId { get; }

    /// <summary>
    /// Tag para diferenciar multiplas attachements para a mesma entidade
    /// </summary>
    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.OwnerTagValue))]
    public string Tag { get; set; }

    /// <summary>
    /// Gets or sets the owner entity of this attached entity
    /// </summary>
    public EntityBase OwnerEntity
    {
        get => OwnerEntityReference?.Instance;
        set => OwnerEntityReference.Instance = value;
    }

    /// <summary>
    /// The owner is serialized and persisted through this reference, not through the OwnerEntity
    /// property.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Owner))]
    private EntityReference<EntityBase> OwnerEntityReference { get; set; }

    /// <summary>
    /// This is an explicit interface implementation, so derived types change its behaviour only by
    /// overriding OnInitializeDependencies.
    /// </summary>
    void ITimeSeriesDependency.InitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesDependencies dependencies)
    {
        OnInitializeDependencies(entities, dependencies);
    }

    /// <summary>
    /// Hook called to initialize dependency informatio
    /// </summary>
    /// <param name="entities"></param>
    /// <param name="dependencies"></param>
    protected virtual void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesDependencies dependencies)
    {
    }
}
