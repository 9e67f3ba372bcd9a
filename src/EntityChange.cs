/*
 * Records one updated entity together with its property changes, serialized as "entity" and
 * "changes", and lazily rebuilds the read-only view of the changes after deserialization.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace FendaVia.Em2s;

[DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
public sealed class EntityChange
{
    [DataMember(Name = "entity")] private readonly EntityBase entity;
    [DataMember(Name = "changes")] private readonly EntityPropertyChange[] changes;
    /// <summary>
    /// A shared empty array for changes that carry no property-level details.
    /// </summary>
    private static readonly EntityPropertyChange[] PropertyChangesEmpty = [];

    /// <summary>
    /// Not serialized, so it is null after deserialization until Changes rebuilds it from the
    /// array.
    /// </summary>
    private ReadOnlyCollection<EntityPropertyChange> changesCollection;

    /// <summary>
    /// The same entity check also runs in the chained constructor.
    /// </summary>
    internal EntityChange(EntityBase entity)
        : this(entity, PropertyChangesEmpty)
    {
        ValidationHelper.IsNotNull(entity, nameof(entity));
    }

    /// <summary>
    /// The array copy is what gets serialized.
    /// </summary>
    internal EntityChange(EntityBase entity, IList<EntityPropertyChange> changes)
    {
        ValidationHelper.IsNotNull(entity, nameof(entity));
        ValidationHelper.AllItemsAreNotNull(changes, nameof(changes));

        this.entity = entity;
        this.changes = changes.ToArray();
        changesCollection = new ReadOnlyCollection<EntityPropertyChange>(changes);
    }

    public EntityBase Entity
    {
        get
        {
            return entity;
        }
    }

    public ReadOnlyCollection<EntityPropertyChange> Changes
    {
        get
        {
            // A deserialized instance arrives with no view, so the first call wraps the array and
            // later calls reuse that wrapper.
            if (changesCollection == null)
            {
                changesCollection = new ReadOnlyCollection<EntityPropertyChange>(changes);
            }

            return changesCollection;
        }
    }

    public override string ToString()
    {
        return entity.ToString();
    }
}
