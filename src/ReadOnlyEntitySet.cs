using System.Collections.ObjectModel;

using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s;

/// <summary>
/// Represents a read-only set of entities, providing quick access by Id or iterating over all entities.
/// </summary>
public sealed class ReadOnlyEntitySet : ReadOnlyCollection<EntityBase>,
                                        IReadOnlyEntitiesCollection
{
    /// <summary>
    /// Primary index keyed by Id; Add throws on a duplicate Id because Dictionary.Add rejects
    /// repeated keys, so an id appears at most once in the set.
    /// </summary>
    private readonly IDictionary<Guid, EntityBase>                         entitiesById;
    /// <summary>
    /// Keyed by the exact runtime type only, and only for types listed in the configuration; a list
    /// longer than one means the singleton lookup returns null.
    /// </summary>
    private readonly IDictionary<Type, List<EntityBase>>                   entitiesSingleton;
    private readonly ISingletonEntityApplicationConfiguration              configuration;
    /// <summary>
    /// Keyed by every interface, the exact type and each base class up to EntityBase, so one entity
    /// appears in several lists.
    /// </summary>
    private readonly IDictionary<Type, List<EntityBase>>                   entitiesByType;
    private readonly IList<IEntityBase>                                    entities;
    /// <summary>
    /// Shared empty result for GetAll; callers receive it as IReadOnlyList and cannot add to it
    /// through that interface.
    /// </summary>
    private static readonly EntityBase[]                                   emptyEntityCollection = new EntityBase[0];

    /// <summary>
    /// Initializes a new instance of the <see cref="ReadOnlyEntitySet"/>
    /// </summary>
    public ReadOnlyEntitySet(IEnumerable<EntityBase> entities, ISingletonEntityApplicationConfiguration configuration)
        : base(new List<EntityBase>())
    {
        ValidationHelper.IsNotNull(configuration, nameof(configuration));
        ValidationHelper.IsNotNull(entities, nameof(entities));

        // Indexes must exist before the loop below, because Add writes to all of them.
        this.entitiesById = new Dictionary<Guid, EntityBase>();
        this.entitiesByType = new Dictionary<Type, List<EntityBase>>();
        this.entitiesSingleton = new Dictionary<Type, List<EntityBase>>();
        this.configuration = configuration;
        this.entities = new List<IEntityBase>();
        foreach (var entity in entities)
        {
            Add(entity);
        }

        // Wraps the live list, so later Add, Remove and Clear calls show through this view without
        // rebuilding it.
        Entities = new ReadOnlyCollection<IEntityBase>(this.entities);
    }

    internal ReadOnlyEntitySet(ISingletonEntityApplicationConfiguration configuration)
        : this(emptyEntityCollection, configuration)
    {
        ValidationHelper.IsNotNull(configuration, nameof(configuration));
    }

    /// <summary>
    /// Gets a read-only collection of the entity set.
    /// </summary>
    internal ReadOnlyCollection<IEntityBase> Entities { get; }

    /// <summary>
    /// Removes all entities from the collection.
    /// </summary>
    public void Clear()
    {
        // Every index and list is cleared together so that lookups never return an entity no
        // longer in Items.
        this.Items.Clear();
        this.entities.Clear();
        this.entitiesById.Clear();
        this.entitiesByType.Clear();
        this.entitiesSingleton.Clear();
    }

    /// <summary>
    /// Get an entity by id.
    /// </summary>
    /// <param name="id">The id of the entity to get.</param>
    /// <returns>The element with the specified index.</returns>
    /// <remarks>The entity is performed in constant time, O(1).</remarks>
    public EntityBase Get(Guid id)
    {
        // Delegates to TryGet so both paths share the same O(1) dictionary lookup; only the
        // missing case differs.
        EntityBase entity = TryGet(id);
        if (entity == null)
        {
            throw new ArgumentException(StringHelper.FormatCurrentUICulture(CoreResources.EntityNotFound, id), nameof(id));
        }

        return entity;
    }

    /// <summary>
    /// Get an entity by id.
    /// </summary>
    /// <param name="id">The id of the entity to get.</param>
    /// <typeparam name="TEntity">The type of the entities in the set.</typeparam>
    /// <returns>The element with the specified index.</returns>
    public TEntity Get<TEntity>(Guid id)
    {
        // The cast through object lets any TEntity compile; a wrong type throws
        // InvalidCastException at run time, while a missing id throws ArgumentException from Get.
        return (TEntity)(object)(Get(id));
    }

    /// <summary>
    /// Tries to get an entity by id.
    /// </summary>
    /// <param name="id">The id of the entity to get.</param>
    /// <returns>the entity if has been found, <see langword="null"/> if has not been found.</returns>
    /// <remarks>The entity is performed in constant time, O(1).</remarks>
    public EntityBase TryGet(Guid id)
    {
        if (!this.entitiesById.TryGetValue(id, out EntityBase entity))
        {
            return null;
        }

        return entity;
    }

    /// <summary>
    /// Tries to get an entity by id.
    /// </summary>
    /// <param name="id">The id of the entity to get.</param>
    /// <typeparam name="TEntity">The type of the entities in the set.</typeparam>
    /// <returns>the entity if has been found, <see langword="null"/> if has not been found.</returns>
    public TEntity TryGet<TEntity>(Guid id)
    {
        // Unlike the non-generic TryGet, this overload validates the id before looking it up.
        ValidationHelper.IsValidId(id, nameof(id));

        // A missing id gives null, which casts to null for reference types; a value-type TEntity
        // would throw on unboxing null.
        return (TEntity)(object)(TryGet(id));
    }

    /// <summary>
    /// Returns a read-only collection with all entities of the specified type in the collection.
    /// </summary>
    /// <param name="entityType">The type of the entities to return.</param>
    /// <returns>an array of entities whose type is <paramref name="entityType"/> or is derived from this type.</returns>
    public IReadOnlyList<EntityBase> GetAll(Type entityType)
    {
        ValidationHelper.IsNotNull(entityType, nameof(entityType));

        // An unknown type yields the shared empty array rather than null, so callers can always
        // enumerate the result.
        if (!this.entitiesByType.TryGetValue(entityType, out var entities))
        {
            return emptyEntityCollection;
        }

        // Returns the internal list itself, so a caller holding it sees later additions and
        // removals.
        return entities;
    }

    /// <summary>
    /// Returns a read-only collection with all entities of the specified type in the collection.
    /// </summary>
    /// <typeparam name="TEntity">The type of the entities to return.</typeparam>
    /// <returns>an array of entities whose type is <typeparamref name="TEntity"/> or is derived from this type.</returns>
    public IReadOnlyList<TEntity> GetAll<TEntity>()
    {
        // Copies into a new array, so the result is a snapshot, unlike the non-generic overload.
        return GetAll(typeof(TEntity)).Cast<TEntity>().ToArray();
    }

    /// <summary>
    /// Gets the singleton entity with type <paramref name="type"/> or a derived class.
    /// </summary>
    /// <param name="type">The class of the singleton entity.</param>
    /// <returns>The singleton entity with type <paramref name="type"/>.</returns>
    public EntityBase GetSingleton(Type type)
    {
        ValidationHelper.IsNotNull(type, nameof(type));

        var entity = TryGetSingleton(type);
        if (entity == null)
        {
            // Also raised when several entities share the type, because TryGetSingleton returns
            // null in that case too.
            throw new ArgumentException(StringHelper.FormatCurrentUICulture(CoreResources.ZeroMoreOneSingletonEntityFound, type.Name), nameof(type));
        }

        return entity;
    }

    /// <summary>
    /// Gets the singleton entity with type <typeparamref name="TEntity"/> or a derived class.
    /// </summary>
    /// <typeparam name="TEntity">The class of the singleton entity.</typeparam>
    /// <returns>The singleton entity with type <typeparamref name="TEntity"/>.</returns>
    public TEntity GetSingleton<TEntity>()
        where TEntity : class
    {
        return (TEntity)(object)(GetSingleton(typeof(TEntity)));
    }

    /// <summary>
    /// Tries to retrieve the singleton entity with type <paramref name="type"/> or a derived class.
    /// </summary>
    /// <param name="type">The class of the singleton entity.</param>
    /// <returns>The singleton entity with type <paramref name="type"/>, or <see langword="null"/> if not found.</returns>
    public EntityBase TryGetSingleton(Type type)
    {
        ValidationHelper.IsNotNull(type, nameof(type));

        // Looks up the exact type only; a derived type is indexed under its own runtime type, not
        // under the requested base.
        if (!this.entitiesSingleton.TryGetValue(type, out List<EntityBase> singletonEntities))
        {
            return null;
        }

        // Two or more instances count as no singleton, so ambiguity is reported as absence rather
        // than as an exception.
        if (singletonEntities.Count > 1)
        {
            return null;
        }

        // Lists are never left empty (Remove deletes the key at zero), so Single finds exactly one
        // here.
        return singletonEntities.Single();
    }

    /// <summary>
    /// Tries to retrieve the singleton entity with type <typeparamref name="TEntity"/> or a derived class.
    /// </summary>
    /// <typeparam name="TEntity">The class of the singleton entity.</typeparam>
    /// <returns>The singleton entity with type <typeparamref name="TEntity"/>, or <see langword="null"/> if not found.</returns>
    public TEntity TryGetSingleton<TEntity>()
        where TEntity : class
    {
        return (TEntity)(object)(TryGetSingleton(typeof(TEntity)));
    }

    /// <summary>
    /// Filters the elements of an <see cref="IEnumerable{T}" /> based on a specified type.
    /// </summary>
    /// <typeparam name="TEntity">The type to filter the elements of the sequence on.</typeparam>
    /// <returns>An <see cref="IEnumerable{T}"/> that contains the elements from the input collection that derived form or that are of type <typeparamref name="TEntity"/>.</returns>
    public IEnumerable<TEntity> OfType<TEntity>()
        where TEntity : IEntityBase
    {
        // Goes through the type index instead of scanning, so the cost is one lookup plus a copy.
        return GetAll<TEntity>();
    }

    /// <summary>
    /// Determines whether the collection contains an entity that maches <paramref name="entity"/>.
    /// </summary>
    /// <param name="entity">The specified entity.</param>
    /// <returns><see langword="true" /> if an entity that maches <paramref name="entity"/> is found in the collection; otherwise, <see langword="false" />.</returns>
    public bool Contains(EntityBase entity)
    {
        ValidationHelper.IsNotNull(entity, nameof(entity));

        return this.entitiesById.ContainsKey(entity.Id);
    }

    /// <summary>
    /// Adds a new entity to the collection.
    /// </summary>
    /// <param name="entity">The entity to add to the collection.</param>
    internal void Add(EntityBase entity)
    {
        ValidationHelper.IsNotNull(entity, nameof(entity));

        // Items, the interface list and the id index are written first; if the id is a duplicate,
        // Dictionary.Add throws after Items and the list already hold the entity.
        this.Items.Add(entity);
        this.entities.Add(entity);
        this.entitiesById.Add(entity.Id, entity);

        Type entityType = entity.GetType();
        
        // Only an exact match of the runtime type against the configured set counts; subclasses
        // are not registered unless listed themselves.
        if(this.configuration.SingletonEntityTypes.Contains(entityType))
        {
            if (!this.entitiesSingleton.TryGetValue(entityType, out List<EntityBase> entities))
            {
                entities = new List<EntityBase>();
                this.entitiesSingleton.Add(entityType, entities);
            }

            entities.Add(entity);
        }
        
        // GetInterfaces returns inherited interfaces too, so each interface gets the entity once.
        foreach (var entityInterface in entityType.GetInterfaces())
        {
            if (!this.entitiesByType.TryGetValue(entityInterface, out List<EntityBase> entities))
            {
                entities = new List<EntityBase>();
                this.entitiesByType.Add(entityInterface, entities);
            }

            entities.Add(entity);
        }

        // Walks from the runtime type up the base chain; for example, with type C deriving from B
        // deriving from EntityBase, the entity goes into the lists for C and B here.
        while (entityType != null &&
               entityType != typeof(EntityBase))
        {
            if (!this.entitiesByType.TryGetValue(entityType, out List<EntityBase> entities))
            {
                entities = new List<EntityBase>();
                this.entitiesByType.Add(entityType, entities);
            }

            entities.Add(entity);

            entityType = entityType.BaseType;
        }

        // The loop stops before EntityBase, so it is added separately; this is skipped only if the
        // chain ran out without reaching EntityBase.
        if (entityType == typeof(EntityBase))
        {
            if (!this.entitiesByType.TryGetValue(entityType, out List<EntityBase> entities))
            {
                entities = new List<EntityBase>();
                this.entitiesByType.Add(entityType, entities);
            }

            entities.Add(entity);
        }
    }

    internal bool Remove(EntityBase entity)
    {
        ValidationHelper.IsNotNull(entity, nameof(entity));

        // Items and the list are cleared before the id check, so an entity not in the id index
        // still gets removed from them.
        this.Items.Remove(entity);
        this.entities.Remove(entity);

        if (!this.entitiesById.Remove(entity.Id))
        {
            return false;
        }

        // Scans every type list instead of recomputing the type chain; lists may stay empty, and
        // GetAll then returns an empty list rather than the shared array.
        foreach (var index in this.entitiesByType.Values)
        {
            index.Remove(entity);
        }

        if (this.entitiesSingleton.TryGetValue(entity.GetType(), out List<EntityBase> entities))
        {
            entities.Remove(entity);
            // The key is dropped when its last entity leaves, which keeps the Single call in
            // TryGetSingleton from meeting an empty list.
            if (entities.Count == 0)
            {
                this.entitiesSingleton.Remove(entity.GetType());
            }
        }

        return true;
    }
}
