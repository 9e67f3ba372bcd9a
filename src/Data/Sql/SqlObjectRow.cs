/*
 * Holds one stored object in memory: its type, id, root id, version and conflict flags, properties
 * and inner objects. A row is a root when its Id equals its RootId, and the provider uses this to
 * separate roots from their inner objects. The nested PropertyRowCollection keeps two things in
 * step with the Properties list: each property's Object back-reference, and the flat
 * EntityReferences list of every entity-reference value found in a property value or, recursively,
 * inside collection values. Because that list is changed only through this collection, adding,
 * replacing, removing or clearing properties always updates it.
 */
using System.Collections.ObjectModel;
using JetBrains.Annotations;
using FendaVia.Em2s.Collections;

namespace FendaVia.Em2s.Data.Sql;

internal sealed class SqlObjectRow
{
    private readonly Guid rootId;
    private readonly Type type;
    private readonly PropertyRowCollection properties;
    private readonly Collection<SqlObjectRow> innerObjects;
    private readonly List<SqlPropertyEntityReferenceValue> entityReferences;
    /// <summary>
    /// A read-only wrapper over the same list, so callers see every change but cannot add or remove
    /// entries.
    /// </summary>
    private readonly ReadOnlyCollection<SqlPropertyEntityReferenceValue> entityReferencesCollection;
    private Guid id;

    public SqlObjectRow(Type type, Guid id, Guid rootId)
    {
        ValidationHelper.IsNotNull(type, "type");
        ValidationHelper.IsValidId(id, "id");
        ValidationHelper.IsValidId(rootId, "rootId");

        this.id = id;
        this.rootId = rootId;
        this.type = type;
        this.properties = new PropertyRowCollection(this);
        this.innerObjects = new NonNullItemCollection<SqlObjectRow>();
        this.entityReferences = new List<SqlPropertyEntityReferenceValue>();
        this.entityReferencesCollection = new ReadOnlyCollection<SqlPropertyEntityReferenceValue>(this.entityReferences);
    }

    /// <summary>
    /// The setter lets the id change after construction, and IsRoot compares against the current
    /// value.
    /// </summary>
    public Guid Id
    {
        get
        {
            return this.id;
        }

        set
        {
            ValidationHelper.IsValidId(value, "value");
            this.id = value;
        }
    }

    /// <summary>
    /// True when the row's type implements IObjectBase.
    /// </summary>
    public bool HasExplicitId
    {
        get
        {
            if (typeof(IObjectBase).IsAssignableFrom(this.type))
            {
                return true;
            }
            return false;
        }
    }

    public Guid RootId
    {
        get
        {
            return this.rootId;
        }
    }

    public bool IsRoot
    {
        get
        {
            if (this.Id == this.RootId)
            {
                return true;
            }
            return false;
        }
    }

    public Type Type
    {
        get
        {
            return this.type;
        }
    }

    public Collection<SqlPropertyRow> Properties
    {
        get
        {
            return this.properties;
        }
    }

    public ReadOnlyCollection<SqlPropertyEntityReferenceValue> EntityReferences
    {
        get
        {
            return this.entityReferencesCollection;
        }
    }

    public Collection<SqlObjectRow> InnerObjects
    {
        get
        {
            return this.innerObjects;
        }
    }

    public int? Version { get; set; }

    public bool? Conflicted { get; set; }

    public bool? FromAutoConfig { get; set; }

    public DateTime? FirstVersionDate { get; set; }

    private sealed class PropertyRowCollection : NonNullItemCollection<SqlPropertyRow>
    {
        private readonly SqlObjectRow @object;

        public PropertyRowCollection(SqlObjectRow @object)
        {
            ValidationHelper.IsNotNull(@object, "object");
            this.@object = @object;
        }

        /// <summary>
        /// The item is stored first, then pointed back at this row, and its entity references are
        /// then collected.
        /// </summary>
        protected override void InsertItem(int index, SqlPropertyRow item)
        {
            base.InsertItem(index, item);
            item.Object = this.@object;

            this.AddEntityReferences(item.Value);
        }

        /// <summary>
        /// The replaced property is detached and its references are removed before the new one is
        /// stored, so no stale references remain.
        /// </summary>
        protected override void SetItem(int index, SqlPropertyRow item)
        {
            SqlPropertyRow oldProperty = this.Items[index];

            if (oldProperty != null)
            {
                oldProperty.Object = null;
                this.RemoveEntityReferences(oldProperty.Value);
            }

            base.SetItem(index, item);
            item.Object = this.@object;

            this.AddEntityReferences(item.Value);
        }

        /// <summary>
        /// Clears the whole reference list at once, because every entry came from these properties.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (SqlPropertyRow property in this.Items)
            {
                property.Object = null;
            }

            this.@object.entityReferences.Clear();
            base.ClearItems();
        }

        /// <summary>
        /// References are removed while the property is still reachable, and its back-reference is
        /// cleared after removal.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            SqlPropertyRow property = this.Items[index];
            this.RemoveEntityReferences(property.Value);
            base.RemoveItem(index);
            property.Object = null;
        }

        /// <summary>
        /// Only entity-reference values and collection values contribute, and collections are
        /// searched recursively. Example: a collection holding reference R1, a nested collection
        /// with R2, and a scalar adds R1 and R2.
        /// </summary>
        private void AddEntityReferences([NotNull] ISqlPropertyValue value)
        {
            if (value is SqlPropertyEntityReferenceValue entityReference)
            {
                this.@object.entityReferences.Add(entityReference);
            }
            else if (value is SqlPropertyCollectionValue collection)
            {
                foreach (ISqlPropertyValue itemValue in collection.Values)
                {
                    this.AddEntityReferences(itemValue);
                }
            }
        }

        /// <summary>
        /// Mirrors AddEntityReferences, and List.Remove drops one matching entry for each reference
        /// found.
        /// </summary>
        private void RemoveEntityReferences([NotNull] ISqlPropertyValue value)
        {
            if (value is SqlPropertyEntityReferenceValue entityReference)
            {
                this.@object.entityReferences.Remove(entityReference);
            }
            else if (value is SqlPropertyCollectionValue collection)
            {
                foreach (ISqlPropertyValue itemValue in collection.Values)
                {
                    this.RemoveEntityReferences(itemValue);
                }
            }
        }
    }
}
