using System;
using System.Runtime.Serialization;

using Microsoft.Extensions.DependencyInjection;

using FendaVia.Em2s.Entities;

namespace FendaVia.Em2s;

/// <summary>
/// Fornece as informações necessárias para a criação de referências a entidades.
/// </summary>
/// <typeparam name="TEntity">O tipo da entidade a que esta referência diz respeito.</typeparam>
[DataContract(Name = "EntityReferenceOf{0}", Namespace = Em2sConstants.Em2sXmlNamespace)]
public class EntityReference<TEntity> : EntityReference, IEntityReference
    where TEntity : IEntityBase
{
    /// <summary>
    /// Inicializa uma nova instância da classe <see cref="EntityReference{TEntity}"/>.
    /// </summary>
    public EntityReference()
        : this(false)
    {            
    }
        
    /// <summary>
    /// Inicializa uma nova instância da classe <see cref="EntityReference{TEntity}"/>.
    /// </summary>
    /// <param name="isEmbedded">Indica se a entidade referenciada é embutida.</param>
    public EntityReference(bool isEmbedded)
        : base(isEmbedded)
    {            
    }
        
    /// <summary>
    /// Obtém a instância da entidade a que esta referência diz respeito.
    /// </summary>        
    public new TEntity Instance
    {
        // Reads may load the entity when the reference resolves lazily; see GetInstance.
        get => GetInstance();
        set => base.Instance = value;
    }

    /// <summary>
    /// Obtém um valor que indica se a entidade referenciada está embutida.
    /// </summary>
    public new bool IsEmbedded => base.IsEmbedded;
    
    IEntityBase IEntityReference.Instance
    {
        get => Instance;
        // The cast throws InvalidCastException when the value is not a TEntity.
        set => Instance = (TEntity)value;
    }

    bool IEntityReference.IsEmbedded
    {
        get => base.IsEmbedded;
        set => base.IsEmbedded = value;
    }

    Guid? IEntityReference.OwnerId
    {
        get => OwnerId;
        set => OwnerId = value;
    }

    /// <inheritdoc/>
    Type IEntityReference.Type => Type;

    /// <inheritdoc/>
    internal override Type Type => typeof(TEntity);

    /// <summary>
    /// The Id is sent as WcfNullable so a missing identifier has an explicit form on the wire.
    /// Reading it through Id runs CheckId first.
    /// </summary>
    [DataMember(Name = "Id")]
    private WcfNullable<Guid> SerializedId
    {
        get => (WcfNullable<Guid>)Id;
        set => Id = (Guid?)value;
    }

    [DataMember(Name = "OwnerId", EmitDefaultValue = false)]
    private WcfNullable<Guid> SerializedOwnerId
    {
        get => (WcfNullable<Guid>)OwnerId;
        set => OwnerId = (Guid?)value;
    }

    [DataMember(Name = "IsEmbedded", EmitDefaultValue = false)]
    private bool SerializedIsEmbedded
    {
        get => IsEmbedded;
        // This goes to base.IsEmbedded directly because the public IsEmbedded here is read-only.
        set => base.IsEmbedded = value;
    }

    [DataMember(Name = "Instance", EmitDefaultValue = false)]
    private new TEntity SerializedInstance
    {
        get => (TEntity)base.SerializedInstance;
        set => base.SerializedInstance = value;
    }

    private TEntity GetInstance()
    {
        if (base.Instance != null)
        {
            return (TEntity)base.Instance;
        }
        else if (Id.HasValue)
        {
            // With no strategy, or with a non-lazy one, an unloaded reference returns its default
            // value even though Id is set.
            if (entityReferenceResolutionStrategy?.Type == EntityReferenceResolutionType.Lazy)
            {
                // Each lazy load opens its own application scope; the loaded entity is cached in
                // base.Instance, so later reads make no call.
                using var scope = entityReferenceResolutionStrategy.Context.CreateApplicationContextScope();
                // The entity is fetched as EntityBase and cast to TEntity on return; a stored
                // entity of another type throws InvalidCastException there.
                var entity = scope.ServiceProvider.GetService<IEntityService>().FindById<EntityBase>(Id.Value);
                base.Instance = entity;
            }
        }

        return (TEntity)base.Instance;
    }
}

/// <summary>
/// Fornece as informações necessárias para a criação de referências a entidades.
/// </summary>
[DataContract(Name = "EntityReference", Namespace = Em2sConstants.Em2sXmlNamespace)]
public abstract class EntityReference
{
    /// <summary>
    /// O identificador do objecto.
    /// </summary>
    private Guid? id;

    /// <summary>
    /// Instância do objeto referenciado.
    /// </summary>
    private IEntityBase instance;

    /// <summary>
    /// O identificador da entidade que contém a propriedade deste objecto.
    /// </summary>
    private Guid? ownerId;

    /// <summary>
    /// Nome da entidade a que esta referência diz respeito.
    /// </summary>
    [DataMember(Name = "Name", EmitDefaultValue = false)]
    private string name;

    /// <summary>
    /// Indica se o nome da entidade a que esta referência diz respeito foi inicializado.
    /// </summary>
    private bool nameInitialized;
        
    /// <summary>
    /// Mnemonica da entidade a que esta referência diz respeito.
    /// </summary>
    [DataMember(Name = "Mnemonic", EmitDefaultValue = false)]
    private string mnemonic;

    /// <summary>
    /// Indica se a mnemonica da entidade a que esta referência diz respeito foi inicializada.
    /// </summary>
    private bool mnemonicInitialized;

    /// <summary>
    /// Descrição da entidade a que esta referência diz respeito.
    /// </summary>
    [DataMember(Name = "Description", EmitDefaultValue = false)]
    private string description;

    /// <summary>
    /// Indica se a descrição da entidade a que esta referência diz respeito foi inicializada.
    /// </summary>
    private bool descriptionInitialized;

    /// <summary>
    /// O path dos Owners da entidade referenciada.
    /// </summary>
    [DataMember(Name = "OwnerPath", EmitDefaultValue = false)]
    private EntityReferenceOwnerPath ownerPath;

    /// <summary>
    /// Indicates whether or not the OwnerPath has been initialized.
    /// </summary>
    private bool ownerPathInitialized;

    /// <summary>
    /// Estratégia que define como resolver a referência (ex. quando é LazyLoading)
    /// </summary>
    protected EntityReferenceResolutionStrategy entityReferenceResolutionStrategy = new EntityReferenceResolutionStrategy();

    /// <summary>
    /// The name of the entity's parent
    /// </summary>
    [DataMember(Name = "ParentName")]
    private string parentName;

    /// <summary>
    /// O tipo <see cref="EntityReferenceAdditionalInformation"/> contido na referência.
    /// </summary>
    [DataMember(Name = "EntityReferenceAdditionalInformation", EmitDefaultValue = false)]
    private EntityReferenceAdditionalInformation entityReferenceAdditionalInformation;

    /// <summary>
    /// Inicializa uma nova instância da classe <see cref="EntityReference"/>.
    /// </summary>
    /// <param name="isEmbedded">Indica se a instância é embutida.</param>
    internal EntityReference(bool isEmbedded)
    {
        IsEmbedded = isEmbedded;
    }        

    /// <summary>
    /// Obtém ou define o identificador deste objeto <seealso cref="IObjectBase"/>.
    /// </summary>
    public Guid? Id
    {
        get
        {
            CheckId();
            return id;
        }

        set
        {
            // Setting the same value does nothing, so it is allowed even on embedded references.
            if (id != value)
            {
                if (IsEmbedded)
                {
                    throw new InvalidOperationException(EntitiesResources.EntityReferenceSetIdEmbeddedEntity);
                }
                else
                {
                    id = value;
                    if (instance != null)
                    {
                        // A cached instance with a different Id is dropped, and the name must be
                        // loaded again.
                        if (value == null || instance.Id != value.Value)
                        {
                            instance = null;
                            nameInitialized = false;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Obtém o caminho das entidades que possuem a entidade referenciada.
    /// </summary>
    public EntityReferenceOwnerPath OwnerPath
    {
        get
        {
            // A reference with an Id whose owner path was never set throws instead of returning
            // null. A reference with no Id returns null.
            if (id.HasValue && !ownerPathInitialized)
            {
                throw new InvalidOperationException(StringHelper.FormatCurrentUICulture(CoreResources.EntityReferenceOwnerPathNotInitialized, nameof(ObjectCriteria.IncludeEntityReferencesOwnerPath)));
            }
            else
            {
                return ownerPath;
            }
        }

        internal set
        {
            ownerPath = value;
            ownerPathInitialized = true;
        }
    }

    /// <summary>
    /// The name of the entity's parent
    /// </summary>
    public string ParentName
    {
        get => parentName;
        internal set => parentName = value;
    }

    /// <summary>
    /// Obtém o nome da entidade a que esta referência diz respeito.
    /// </summary>
    public string Name
    {
        get
        {
            // A loaded instance takes priority over the name that was set or deserialized.
            if (instance != null)
            {
                return instance.Name;
            }
            else if (id.HasValue && !nameInitialized)
            {
                throw new InvalidOperationException(StringHelper.FormatCurrentUICulture(CoreResources.EntityReferenceNameNotInitialized, nameof(ObjectCriteria.IncludeEntityReferencesName)));
            }
            else
            {
                return name;
            }
        }

        internal set
        {
            name = value;
            nameInitialized = true;
        }
    }

    /// <summary>
    /// Obtém a mnemonica da entidade a que esta referência diz respeito.
    /// </summary>
    public string Mnemonic
    {
        get
        {
            if (instance != null)
            {
                return instance.Mnemonic;
            }
            else if (id.HasValue && !mnemonicInitialized)
            {
                throw new InvalidOperationException(StringHelper.FormatCurrentUICulture(CoreResources.EntityReferenceMnemonicNotInitialized, nameof(ObjectCriteria.IncludeEntityReferencesMnemonic)));
            }
            else
            {
                return mnemonic;
            }
        }

        internal set
        {
            mnemonic = value;
            mnemonicInitialized = true;
        }
    }

    /// <summary>
    ///Gets the entity reference additional information.
    /// </summary>
    public EntityReferenceAdditionalInformation EntityReferenceAdditionalInformation
    {
        get
        {
            if (instance != null)
            {
                // With a loaded instance the information is rebuilt on every read and overwrites
                // any stored value.
                entityReferenceAdditionalInformation = EntityReferenceAdditionalInformation.BuildAdditionalInformation(instance);
            }

            return entityReferenceAdditionalInformation;
        }

        internal set
        {
            entityReferenceAdditionalInformation = value;
        }
    }

    /// <summary>
    /// Obtém a descrição da entidade a que esta referência diz respeito.
    /// </summary>
    public string Description
    {
        get
        {
            if (instance != null)
            {
                return instance.Description;
            }
            else if (id.HasValue && !descriptionInitialized)
            {
                throw new InvalidOperationException(StringHelper.FormatCurrentUICulture(CoreResources.EntityReferenceDescriptionNotInitialized, nameof(ObjectCriteria.IncludeEntityReferencesDescription)));
            }
            else
            {
                return description;
            }
        }

        internal set
        {
            description = value;
            descriptionInitialized = true;
        }
    }

    /// <summary>
    /// Obtém a instância da entidade a que esta referência diz respeito.
    /// </summary>        
    internal IEntityBase Instance
    {
        get => instance;

        set
        {
            // This uses object.Equals, so assigning the same instance again keeps the cached
            // additional information.
            if (!object.Equals(instance, value))
            {
                instance = value;
                if (instance == null)
                {
                    // Clearing the instance also clears the Id, so the reference becomes empty
                    // rather than pointing at an unloaded entity.
                    id = null;
                    entityReferenceAdditionalInformation = null;
                }
                else
                {
                    id = value.Id;
                    entityReferenceAdditionalInformation = EntityReferenceAdditionalInformation.BuildAdditionalInformation(instance);
                }
            }
        }
    }

    /// <summary>
    /// Obtém um valor que indica se a entidade referenciada está embutida.
    /// </summary>
    internal bool IsEmbedded { get; set; }

    internal Guid? OwnerId { get => ownerId; set => ownerId = value; }

    internal IEntityBase SerializedInstance { get; set; }

    /// <summary>
    /// Gets the type that represents the entity.
    /// </summary>
    /// <value>
    /// The type that represents the entity.
    /// </value>
    internal abstract Type Type { get; }

    /// <summary>
    /// Defines a estratégia de como resolver a referência (p.ex. Lazy)
    /// </summary>
    /// <param name="strategy">A estratégia de resolução da referência.</param>
    internal void SetEntityReferenceResolutionStrategy(EntityReferenceResolutionStrategy strategy)
    {
        this.entityReferenceResolutionStrategy = strategy;
    }

    /// <summary>
    /// Checks the state of the identifer.
    /// </summary>
    private void CheckId()
    {
        // If the Instance is set and id is null, id.Value throws InvalidOperationException.
        if (Instance != null && Instance.Id != id.Value)
        {
            id = Instance.Id;
        }
    }

    /// <summary>
    /// Executa durante o processo de serialização.
    /// </summary>
    /// <param name="context">O contexto.</param>
    [OnSerializing]
    private void OnSerializing(StreamingContext context)
    {
        CheckId();
        // The embedded entity is copied in only for the duration of serialization, and only when
        // the global setting allows it; OnSerialized clears it again.
        if (IsEmbedded && Em2sSection.Current.GlobalEntitiesSettings.SerializeEmbeddedEntities)
        {
            SerializedInstance = Instance;
        }
    }

    /// <summary>
    /// Executedes during the serialization process.
    /// </summary>
    /// <param name="context">The context.</param>
    [OnSerialized]
    private void OnSerialized(StreamingContext context)
    {
        if (IsEmbedded && Em2sSection.Current.GlobalEntitiesSettings.SerializeEmbeddedEntities)
        {
            SerializedInstance = null;
        }
    }

    /// <summary>
    /// Executa durante o processo de desserialização.
    /// </summary>
    /// <param name="context">O contexto.</param>
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        if (IsEmbedded && Em2sSection.Current.GlobalEntitiesSettings.SerializeEmbeddedEntities)
        {
            instance = SerializedInstance;
            SerializedInstance = null;
            // An embedded reference that came with an Id but no instance is rejected, because it
            // cannot be resolved later by Id.
            if (Id.HasValue && Instance == null)
            {
                throw new InvalidOperationException(StringHelper.FormatCurrentCulture(EntitiesResources.EntityReferenceEmbeddedWithNoInstance, Id, ownerId));
            }
        }
    }
}
