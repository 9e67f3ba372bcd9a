/*
 * Holds entity references in one list and exposes two views of it. Enumerating the collection, or
 * Add, works on EntityReference objects. The Collection property exposes the referenced entities
 * as a Collection<TEntity>, backed by InstanceCollection, which reads and writes through the same
 * list. Adding an entity through that view wraps it in a new reference, and adding a null
 * reference directly stores an empty reference instead. Serialization treats the type as a
 * collection of references, with GetKnownTypes naming the reference type.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace FendaVia.Em2s;

[CollectionDataContract(Name = "EntityCollectionOf{0}", Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
[KnownType("GetKnownTypes")]
public sealed class EntityCollection<TEntity> : IEnumerable<EntityReference<TEntity>>, IEntityCollection where TEntity : IEntityBase
{
    /// <summary>
    /// The only store: both the reference view and the entity view read and write this list.
    /// </summary>
    private readonly List<EntityReference<TEntity>> references;
    private readonly InstanceCollection instanceCollection;
    private readonly Collection<TEntity> externalCollection;

    public EntityCollection()
    {
        references = new List<EntityReference<TEntity>>();
        instanceCollection = new InstanceCollection(references);
        // Collection<T> wraps the given list without copying it, so edits through Collection go
        // straight into references.
        externalCollection = new Collection<TEntity>(instanceCollection);
    }

    public Collection<TEntity> Collection
    {
        get
        {
            return externalCollection;
        }
    }

    IList IEntityCollection.Collection
    {
        get
        {
            return externalCollection;
        }
    }

    IList IEntityCollection.EntityReferenceCollection
    {
        get
        {
            return instanceCollection.InnerReferencesCollection;
        }
    }

    void IEntityCollection.Add(IEntityReference entityReference)
    {
        // A reference of another generic type fails this cast with InvalidCastException.
        var eref = (EntityReference<TEntity>)entityReference;
        Add(eref);
    }

    public void Add(EntityReference<TEntity> item)
    {
        // A null reference is replaced by an empty one, so the list holds no null references.
        if (item == null)
        {
            item = new EntityReference<TEntity>();
        }

        references.Add(item);
    }

    public IEnumerator<EntityReference<TEntity>> GetEnumerator()
    {
        return references.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return references.GetEnumerator();
    }

    /// <summary>
    /// Found by name through the KnownType attribute on the class.
    /// </summary>
    private static Type[] GetKnownTypes()
    {
        return [typeof(EntityReference<TEntity>)];
    }

    /// <summary>
    /// Adapts the reference list to lists of entities: reads project each reference to its
    /// Instance, and writes wrap entities in new references.
    /// </summary>
    private class InstanceCollection : IList<TEntity>, IList
    {
        private List<EntityReference<TEntity>> references;

        public InstanceCollection(List<EntityReference<TEntity>> references)
        {
            this.references = references;
        }

        public IList InnerReferencesCollection
        {
            get
            {
                return references;
            }
        }

        public int Count
        {
            get
            {
                return references.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return ((ICollection<EntityReference<TEntity>>)references).IsReadOnly;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return ((ICollection)references).IsSynchronized;
            }
        }

        public object SyncRoot
        {
            get
            {
                return ((IList)references).SyncRoot;
            }
        }

        public bool IsFixedSize
        {
            get
            {
                return ((IList)references).IsFixedSize;
            }
        }

        public TEntity this[int index]
        {
            get
            {
                return references[index].Instance;
            }
            // Replaces the Instance of the existing reference, which stays in its slot.
            set
            {
                references[index].Instance = value;
            }
        }

        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                this[index] = (TEntity)value;
            }
        }

        /// <summary>
        /// Returns the first reference whose Instance equals the item, where a null item matches a
        /// reference with no instance. For example, references holding [A, null, A] give 0 for A, 1
        /// for null, and -1 for anything else.
        /// </summary>
        public int IndexOf(TEntity item)
        {
            return references.FindIndex(eref => eref.Instance != null ? eref.Instance.Equals(item) : item == null);
        }

        public void Insert(int index, TEntity item)
        {
            references.Insert(index, new EntityReference<TEntity> { Instance = item });
        }

        void IList<TEntity>.RemoveAt(int index)
        {
            references.RemoveAt(index);
        }

        void IList.RemoveAt(int index)
        {
            references.RemoveAt(index);
        }

        public void Add(TEntity item)
        {
            references.Add(new EntityReference<TEntity> { Instance = item });
        }

        public void Clear()
        {
            references.Clear();
        }

        public bool Contains(TEntity item)
        {
            if (item == null)
            {
                return references.Any(eref => eref.Instance == null);
            }

            return references.Exists(eref => eref.Instance != null && eref.Instance.Equals(item));
        }

        /// <summary>
        /// Copies the projected instances; three references copied with arrayIndex 2 fill array[2]
        /// through array[4].
        /// </summary>
        public void CopyTo(TEntity[] array, int arrayIndex)
        {
            var entities = references.Select(eref => eref.Instance).ToArray();
            Array.Copy(entities, 0, array, arrayIndex, entities.Length);
        }

        public bool Remove(TEntity item)
        {
            // Removes only the first match found by IndexOf.
            var index = IndexOf(item);
            if (index >= 0)
            {
                references.RemoveAt(index);
                return true;
            }

            return false;
        }

        public IEnumerator<TEntity> GetEnumerator()
        {
            // A lazy projection over the live list, so changing the list while enumerating makes
            // List's enumerator throw.
            return references.Select(eref => eref.Instance).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void CopyTo(Array array, int index)
        {
            // Any array that is not a TEntity[] fails the cast with InvalidCastException.
            CopyTo((TEntity[])array, index);
        }

        /// <summary>
        /// Returns the position IndexOf finds, which is the first reference whose Instance equals
        /// the value.
        /// </summary>
        public int Add(object value)
        {
            Add((TEntity)value);
            return IndexOf((TEntity)value);
        }

        public bool Contains(object value)
        {
            return Contains((TEntity)value);
        }

        public int IndexOf(object value)
        {
            return IndexOf((TEntity)value);
        }

        public void Insert(int index, object value)
        {
            Insert(index, (TEntity)value);
        }

        public void Remove(object value)
        {
            Remove((TEntity)value);
        }
    }
}
