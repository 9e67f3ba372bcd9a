/*
 * Base class for configuration entities, holding an Id, name, mnemonic, description, a parent link
 * kept in an EntityReference, attached properties and version metadata. The root starts as the
 * entity itself and can be redirected through IInnerObject; GetFullName follows roots, or parents
 * when there is no other root, to build a ">"-joined path. Internal lifecycle methods check their
 * context for null and then call virtual On* hooks, which subclasses override. Several validation
 * interfaces funnel into OnValidate overloads: the obsolete ones collect errors into a new
 * collection, and the current ones report through a context. GetKey prefers unique-constraint
 * values over the Id.
 */
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using FendaVia.Em2s.Collections;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Entities;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s;

[DataContract(Name = "EntityBase", Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
public abstract class EntityBase : IEntityBase, IAttachableEntity, IInnerObject, IValidatableObject, IContextualValidatableObject, IVersionContextValidatableObject, IConfigurationVersionValidatableObject
{
    /// <summary>
    /// Starts as this. When set to another object through IInnerObject, GetFullName follows it
    /// instead of Parent.
    /// </summary>
    private object root;
    private string name;
    /// <summary>
    /// Lets EndCreation run OnCreated at most once per instance.
    /// </summary>
    private bool isCreated;

    [DataMember]
    [LocalizableDisplayName(typeof(EntitiesResources), "EntityBaseId")]
    public Guid Id { get; set; }

    [DataMember]
    [ConfigurationPersistable(IsVersioned = false)]
    [LocalizableDisplayName(typeof(EntitiesResources), "Name")]
    public virtual string Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
        }
    }

    [DataMember]
    [ConfigurationPersistable(IsVersioned = false)]
    [LocalizableDisplayName(typeof(EntitiesResources), "Mnemonic")]
    public string Mnemonic { get; set; }

    [DataMember]
    [ConfigurationPersistable(IsVersioned = false)]
    [LocalizableDisplayName(typeof(EntitiesResources), "Description")]
    public string Description { get; set; }

    /// <summary>
    /// Goes through ParentReference, which also backs IEntityBase.ParentId, so the parent can be
    /// known by Id alone.
    /// </summary>
    public virtual EntityBase Parent
    {
        get
        {
            return ParentReference.Instance;
        }
        set
        {
            ParentReference.Instance = value;
        }
    }

    /// <summary>
    /// Builds a new read-only wrapper on every call over the current store; a wrapper taken earlier
    /// does not see a store later swapped in through IAttachableEntity.
    /// </summary>
    [LocalizableDisplayName(typeof(EntitiesResources), "AttachedProperties")]
    public ReadOnlyCollection<AttachedProperty> AttachedProperties
    {
        get
        {
            return new ReadOnlyCollection<AttachedProperty>(AttachedPropertiesStore);
        }
    }

    [DataMember]
    [LocalizableDisplayName(typeof(EntitiesResources), "EntityBaseVersionId")]
    public int VersionId { get; internal set; }

    public DateTime? FirstVersionDate { get; set; }

    public Guid DocumentId { get; internal set; }

    public int StartVersionId { get; internal set; }

    public int? EndVersionId { get; internal set; }

    public Guid[] ReferencesIds { get; internal set; }

    public string UserId { get; internal set; }

    public bool Conflicted { get; internal set; }

    protected IServiceProvider ServiceProvider { get; private set; }

    protected Collection<AttachedProperty> AttachedPropertiesStore { get; set; }

    /// <summary>
    /// Name starts empty, so the base OnValidate reports it as required until it is set.
    /// </summary>
    protected EntityBase()
        : this(string.Empty)
    {
    }

    /// <summary>
    /// Gives every new entity a fresh Guid and non-null text fields. It also creates the parent
    /// reference and the attached-property store, so Parent and AttachedProperties work on a
    /// freshly constructed entity.
    /// </summary>
    protected EntityBase(string name)
    {
        root = this;
        Id = Guid.NewGuid();
        this.name = name;
        Mnemonic = string.Empty;
        Description = string.Empty;
        ParentReference = new EntityReference<EntityBase>();
        AttachedPropertiesStore = new Collection<AttachedProperty>();
    }

    /// <summary>
    /// Private, yet serialized under the name "Parent", so the reference object is what gets
    /// serialized rather than the parent entity itself.
    /// </summary>
    [DataMember(Name = "Parent")]
    [ConfigurationPersistable(IsVersioned = false)]
    [LocalizableDisplayName(typeof(EntitiesResources), "ParentReference")]
    private EntityReference<EntityBase> ParentReference { get; set; }

    /// <summary>
    /// The setter rejects a null collection or null items before replacing the store.
    /// </summary>
    [DataMember(Name = "AttachedProperties")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "AttachedProperties")]
    Collection<AttachedProperty> IAttachableEntity.AttachedProperties
    {
        get
        {
            return AttachedPropertiesStore;
        }
        set
        {
            ValidationHelper.IsNotNull(value, nameof(value));
            ValidationHelper.AllItemsAreNotNull(value, nameof(value));

            AttachedPropertiesStore = value;
        }
    }

    Guid? IEntityBase.ParentId
    {
        get
        {
            return ParentReference.Id;
        }
        set
        {
            ParentReference.Id = value;
        }
    }

    int IVersionableObject.VersionId
    {
        get
        {
            return VersionId;
        }
        set
        {
            VersionId = value;
        }
    }

    object IInnerObject.Root
    {
        get
        {
            return root;
        }
        set
        {
            root = value;
        }
    }

    /// <summary>
    /// Internal read-only view of the same root that IInnerObject.Root can replace.
    /// </summary>
    internal object Root => root;

    internal IServiceProvider ServiceProviderInternal => ServiceProvider;

    public object GetRoot()
    {
        return root;
    }

    /// <summary>
    /// The ids list stops the walk if an entity is met twice, so a cycle cannot loop forever. A
    /// root that is not an EntityBase becomes null through the cast and ends the walk. A null Name
    /// adds an empty segment. For example, "Pump", whose parent is "Plant" with no parent of its
    /// own, collects [Pump, Plant], which reverses to "Plant&gt;Pump".
    /// </summary>
    public string GetFullName()
    {
        var ids = new List<Guid>();
        var names = new List<string>();

        var entity = this;
        while (entity != null)
        {
            if (ids.Contains(entity.Id))
            {
                break;
            }

            names.Add($"{entity.Name}");
            ids.Add(entity.Id);
            // A root other than the entity itself takes priority over Parent as the next step up.
            if (entity.root != null && !ReferenceEquals(entity.root, entity))
            {
                entity = entity.root as EntityBase;
            }
            else
            {
                entity = entity.Parent;
            }
        }

        names.Reverse();
        var fullName = string.Join(">", names);
        return fullName;
    }

    public override string ToString()
    {
        return Name;
    }

    /// <summary>
    /// Throws InvalidOperationException when no application is given; otherwise the visitor
    /// validates this entity under its Name.
    /// </summary>
    public ObjectValidationResults Validate(IConfigurationApplication application)
    {
        if (application == null)
        {
            throw new InvalidOperationException(ConfigurationResources.NoApplicationStarted);
        }

        return ConfigurationObjectValidationVisitor.Validate(this, Name, application);
    }

    /// <summary>
    /// Legacy path: a new collection is filled by the obsolete OnValidate(errors) hook and then
    /// returned.
    /// </summary>
    [Obsolete("For compatibility mode only")]
    IEnumerable<ObjectValidationError> IValidatableObject.Validate()
    {
        var errors = new NonNullItemCollection<ObjectValidationError>();
        OnValidate(errors);

        return errors;
    }

    void IContextualValidatableObject.Validate(IObjectValidationContext context)
    {
        OnValidate(context);
    }

    [Obsolete("For compatibility mode only")]
    IEnumerable<ObjectValidationError> IVersionContextValidatableObject.ValidateVersionContext(ReadOnlyCollection<IEntityBase> entities)
    {
        var errors = new NonNullItemCollection<ObjectValidationError>();
        OnValidateVersionContext(entities, errors);

        return errors;
    }
    /// <summary>
    /// Checks the context for null here, and the hook checks it again before subclass rules run.
    /// </summary>
    void IConfigurationVersionValidatableObject.Validate(IConfigurationVersionObjectValidationContext context)
    {
        ValidationHelper.IsNotNull(context, nameof(context));

        OnValidate(context);
    }

    /// <summary>
    /// An entity type with unique constraints is keyed by their current values; otherwise the key
    /// falls back to the Id.
    /// </summary>
    internal IEntityKey GetKey()
    {
        var entityKeys = UniqueConstraintHelper.GetUniqueConstraintsValues(this);
        if (entityKeys.Count > 0)
        {
            return new UniqueConstraintsEntityKey(entityKeys);
        }

        return new IdEntityKey(Id);
    }

    /// <summary>
    /// The flag is set only after OnCreated returns. A second call does nothing, but if OnCreated
    /// throws, the flag stays false and a later call runs the hook again.
    /// </summary>
    internal void EndCreation(IEntityConfigurationContext context)
    {
        ValidationHelper.IsNotNull(context, nameof(context));

        if (!isCreated)
        {
            OnCreated(context);
            isCreated = true;
        }
    }

    internal void SetServiceProvider(IServiceProvider serviceProvider)
    {
        ServiceProvider = serviceProvider;
    }

    internal void StartInitialization(ISimulationLoadingContext context)
    {
        ValidationHelper.IsNotNull(context, nameof(context));

        OnInitializing(context);
    }

    internal void Save(IEntitySavingContext context)
    {
        ValidationHelper.IsNotNull(context, nameof(context));

        OnSave(context);
    }

    internal void Delete(EntityDeletionContext context)
    {
        ValidationHelper.IsNotNull(context, nameof(context));

        OnDelete(context);
    }

    internal void Create(IEntityCreationContext context)
    {
        ValidationHelper.IsNotNull(context, nameof(context));

        OnCreate(context);
    }

    /// <summary>
    /// Applies the same strategy to every entity reference EntityReferencesProvider finds on this
    /// entity, including ParentReference if it is reported.
    /// </summary>
    internal void SetEntityReferenceResolutionStrategy(EntityReferenceResolutionStrategy strategy)
    {
        foreach (var entityReference in EntityReferencesProvider.GetAllEntityReferences(this))
        {
            entityReference.SetEntityReferenceResolutionStrategy(strategy);
        }
    }

    /// <summary>
    /// Does nothing unless the configuration reports IsStateless. In that case it stores the
    /// context itself as the service provider and builds an application context for the current
    /// configuration version. It then switches every entity reference to lazy resolution against
    /// that application context.
    /// </summary>
    protected internal virtual void OnSaved(EntitySavedContext context)
    {
        if (!context.GetService<Microsoft.Extensions.Configuration.IConfiguration>().IsStateless())
        {
            return;
        }
        SetServiceProvider(context);
        var serviceProvider = context.GetService<System.IServiceProvider>();
        var version = context.GetService<IConfigurationVersionManager>().GetCurrent();
        var applicationContext = new ConfigurationApplicationContext(serviceProvider, version);

        var entityReferenceResolutionStrategy =
            new EntityReferenceResolutionStrategy(
                EntityReferenceResolutionType.Lazy, applicationContext);
        SetEntityReferenceResolutionStrategy(entityReferenceResolutionStrategy);
    }

    /// <summary>
    /// The base hooks from here on only check their argument, so overrides may call base without
    /// side effects.
    /// </summary>
    protected virtual void OnInitializing(ISimulationLoadingContext context)
    {
        ValidationHelper.IsNotNull(context, nameof(context));
    }

    protected virtual void OnSave(IEntitySavingContext context)
    {
        ValidationHelper.IsNotNull(context, nameof(context));
    }

    protected virtual void OnDelete(EntityDeletionContext context)
    {
        ValidationHelper.IsNotNull(context, nameof(context));
    }

    [Obsolete("Use the validation EntityBase.OnValidateVersionContext() or IConfigurationVersionValidator features instead.")]
    protected static UniqueConstraint GetUniqueConstraint<TEntity>(string name) where TEntity : EntityBase
    {
        ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));

        return UniqueConstraintHelper.GetUniqueConstraint(typeof(TEntity), name);
    }

    /// <summary>
    /// Obsolete hook fed by IVersionContextValidatableObject; the base adds no errors.
    /// </summary>
    [Obsolete("Overrides the OnValidate(IConfigurationVersionObjectValidationContext) method instead.")]
    protected virtual void OnValidateVersionContext(ReadOnlyCollection<IEntityBase> entities, ICollection<ObjectValidationError> errors)
    {
        ValidationHelper.IsNotNull(entities, nameof(entities));
        ValidationHelper.IsNotNull(errors, nameof(errors));
    }

    protected virtual void OnValidate(IConfigurationVersionObjectValidationContext context)
    {
        ValidationHelper.IsNotNull(context, nameof(context));
    }

    [Obsolete("Overrides the OnValidate(IEntityValidationContext) method instead.")]
    protected virtual void OnValidate(ICollection<ObjectValidationError> errors)
    {
        ValidationHelper.IsNotNull(errors, nameof(errors));
    }

    /// <summary>
    /// The base rule requires a non-whitespace Name; an override that skips base.OnValidate drops
    /// this check.
    /// </summary>
    protected virtual void OnValidate(IObjectValidationContext context)
    {
        ValidationHelper.IsNotNull(context, nameof(context));

        if (string.IsNullOrWhiteSpace(Name))
        {
            context.AddRequiredPropertyError(() => Name);
        }
    }

    /// <summary>
    /// Called by Create after its null check; the base does nothing.
    /// </summary>
    protected virtual void OnCreate(IEntityCreationContext context)
    {
    }

    /// <summary>
    /// Reached only through EndCreation, so it runs once per instance unless it throws.
    /// </summary>
    protected virtual void OnCreated(IEntityConfigurationContext context)
    {
        ValidationHelper.IsNotNull(context, nameof(context));
    }
}
