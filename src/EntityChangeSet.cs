/*
 * Groups the outcome of a save into inserted, updated, deleted, unchanged and duplicated entities.
 * Constructors snapshot each input sequence into an array, which is what gets serialized, and wrap
 * it in a read-only collection that the properties return. The shorter constructors chain to the
 * full one, passing empty arrays for the groups they lack. The wrappers are not serialized, so
 * OnDeserialized rebuilds them from the arrays.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace FendaVia.Em2s;

[DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
public class EntityChangeSet
{
    /// <summary>
    /// Declared as IList but always given an array, by the constructor or by deserialization.
    /// </summary>
    [DataMember(Name = "Duplicated")]
    private readonly IList<DuplicatedEntities> duplicated;
    private static readonly EntityPropertyChange[] PropertyChangesEmpty = [];

    [DataMember(Name = "Inserts")]
    private EntityBase[] inserts;
    private ReadOnlyCollection<EntityBase> insertsCollection;
    [DataMember(Name = "Updates")]
    private EntityChange[] updates;
    private ReadOnlyCollection<EntityChange> updatesCollection;
    [DataMember(Name = "Deletes")]
    private EntityBase[] deletes;
    private ReadOnlyCollection<EntityBase> deletesCollection;
    [DataMember(Name = "Unchanged")]
    private EntityBase[] unchanged;
    private ReadOnlyCollection<EntityBase> unchangedCollection;

    private ReadOnlyCollection<DuplicatedEntities> duplicatedCollection;

    /// <summary>
    /// Obsolete form: no unchanged entities. The checks repeat those of the chained constructor.
    /// </summary>
    [Obsolete("Use the EntityChangeSet(IEnumerable<EntityBase>, IEnumerable<EntityChange>, IEnumerable<EntityBase>, IEnumerable<EntityBase>) constructor instead.")]
    public EntityChangeSet(IEnumerable<EntityBase> inserts, IEnumerable<EntityChange> updates, IEnumerable<EntityBase> deletes)
        : this(inserts, updates, deletes, new EntityBase[0])
    {
        ValidationHelper.AllItemsAreNotNull(inserts, nameof(inserts));
        ValidationHelper.AllItemsAreNotNull(updates, nameof(updates));
        ValidationHelper.AllItemsAreNotNull(deletes, nameof(deletes));
    }

    /// <summary>
    /// No duplicated entities.
    /// </summary>
    public EntityChangeSet(IEnumerable<EntityBase> inserts, IEnumerable<EntityChange> updates,
        IEnumerable<EntityBase> deletes, IEnumerable<EntityBase> unchanged)
        : this(inserts, updates, deletes, unchanged, new DuplicatedEntities[0])
    {
        ValidationHelper.AllItemsAreNotNull(inserts, nameof(inserts));
        ValidationHelper.AllItemsAreNotNull(updates, nameof(updates));
        ValidationHelper.AllItemsAreNotNull(deletes, nameof(deletes));
        ValidationHelper.AllItemsAreNotNull(unchanged, nameof(unchanged));
    }

    /// <summary>
    /// Each sequence is walked once by its null-item check and again by ToArray. After that, later
    /// changes to the caller's collections are not seen.
    /// </summary>
    public EntityChangeSet(IEnumerable<EntityBase> inserts, IEnumerable<EntityChange> updates,
        IEnumerable<EntityBase> deletes, IEnumerable<EntityBase> unchanged,
        IReadOnlyList<DuplicatedEntities> duplicated)
    {
        ValidationHelper.AllItemsAreNotNull(inserts, nameof(inserts));
        ValidationHelper.AllItemsAreNotNull(updates, nameof(updates));
        ValidationHelper.AllItemsAreNotNull(deletes, nameof(deletes));
        ValidationHelper.AllItemsAreNotNull(unchanged, nameof(unchanged));
        ValidationHelper.AllItemsAreNotNull(duplicated, nameof(duplicated));

        this.inserts = inserts.ToArray();
        insertsCollection = new ReadOnlyCollection<EntityBase>(this.inserts);
        this.deletes = deletes.ToArray();
        deletesCollection = new ReadOnlyCollection<EntityBase>(this.deletes);
        this.updates = updates.ToArray();
        updatesCollection = new ReadOnlyCollection<EntityChange>(updates.ToArray());
        this.unchanged = unchanged.ToArray();
        unchangedCollection = new ReadOnlyCollection<EntityBase>(this.unchanged);
        this.duplicated = duplicated.ToArray();
        duplicatedCollection = new ReadOnlyCollection<DuplicatedEntities>(this.duplicated);
    }

    public ReadOnlyCollection<EntityBase> Inserts
    {
        get
        {
            return insertsCollection;
        }
    }

    public ReadOnlyCollection<EntityChange> Updates
    {
        get
        {
            return updatesCollection;
        }
    }

    public ReadOnlyCollection<EntityBase> Deletes
    {
        get
        {
            return deletesCollection;
        }
    }

    public ReadOnlyCollection<EntityBase> Unchanged
    {
        get
        {
            return unchangedCollection;
        }
    }

    public ReadOnlyCollection<DuplicatedEntities> Duplicated
    {
        get
        {
            return duplicatedCollection;
        }
    }

    /// <summary>
    /// Data contract deserialization does not run constructors, so every wrapper is null until this
    /// callback rebuilds them from the deserialized arrays.
    /// </summary>
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        insertsCollection = new ReadOnlyCollection<EntityBase>(inserts);
        updatesCollection = new ReadOnlyCollection<EntityChange>(updates);
        deletesCollection = new ReadOnlyCollection<EntityBase>(deletes);
        unchangedCollection = new ReadOnlyCollection<EntityBase>(unchanged);
        duplicatedCollection = new ReadOnlyCollection<DuplicatedEntities>(duplicated);
    }
}
