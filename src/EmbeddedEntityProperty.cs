/*
 * Describes one property of a container object whose value is an embedded entity, located by a
 * member path. The children form a tree of nested embedded properties. Each node can report the
 * serialized name of its property. It can also build a key that ties the container's identity to
 * the path. Id and ToString read through the held instance, which may be null.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.Serialization;

namespace FendaVia.Em2s;

public sealed class EmbeddedEntityProperty
{
    /// <summary>
    /// Owner of the property; GetKey uses it to anchor the embedded entity's identity.
    /// </summary>
    private readonly IObjectBase container;
    private readonly MemberPath path;
    private readonly PropertyInfo property;
    private readonly IEntityBase instance;
    /// <summary>
    /// A read-only wrapper over the list given to the constructor, not a copy, so later edits to
    /// that list show through here.
    /// </summary>
    private readonly ReadOnlyCollection<EmbeddedEntityProperty> children;

    /// <summary>
    /// Container, path and property are checked for null, and children for null items, but instance
    /// is not checked: a null instance is allowed and makes Id return null.
    /// </summary>
    public EmbeddedEntityProperty(IObjectBase container, MemberPath path, PropertyInfo property,
        IEntityBase instance, IList<EmbeddedEntityProperty> children)
    {
        ValidationHelper.IsNotNull(container, nameof(container));
        ValidationHelper.IsNotNull(path, nameof(path));
        ValidationHelper.IsNotNull(property, nameof(property));
        ValidationHelper.AllItemsAreNotNull(children, nameof(children));

        this.container = container;
        this.path = path;
        this.property = property;
        this.instance = instance;
        this.children = new ReadOnlyCollection<EmbeddedEntityProperty>(children);
    }

    public IObjectBase Container
    {
        get
        {
            return container;
        }
    }

    public MemberPath Path
    {
        get
        {
            return path;
        }
    }

    public PropertyInfo Property
    {
        get
        {
            return property;
        }
    }

    public IEntityBase Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Reads the Id through IObjectBase when an instance is held; an empty property yields null
    /// rather than throwing.
    /// </summary>
    public Guid? Id
    {
        get
        {
            if (instance != null)
            {
                return ((IObjectBase)instance).Id;
            }
            else
            {
                return null;
            }
        }
    }

    public ReadOnlyCollection<EmbeddedEntityProperty> Children
    {
        get
        {
            return children;
        }
    }

    /// <summary>
    /// Prefers the Name of a DataMemberAttribute on the property, looked up through AttributesCache
    /// with true as the second argument. For example, [DataMember(Name = "max")] on MaxValue gives
    /// "max", while a missing attribute or a null Name gives "MaxValue".
    /// </summary>
    public string UserPropertyName
    {
        get
        {
            var att = AttributesCache.Get<DataMemberAttribute>(Property, true);
            if (att != null && att.Name != null)
            {
                return att.Name;
            }

            return Property.Name;
        }
    }

    /// <summary>
    /// An EntityBase container contributes its own key, which is unique-constraint values when it
    /// has any and its Id otherwise. Any other container contributes only its Id. Pairing that key
    /// with the path keeps two embedded properties of the same container apart.
    /// </summary>
    public EmbeddedEntityKey GetKey()
    {
        var entity = container as EntityBase;
        if (entity == null)
        {
            return new EmbeddedEntityKey(new IdEntityKey(container.Id), path);
        }
        else
        {
            return new EmbeddedEntityKey(entity.GetKey(), path);
        }
    }

    public override string ToString()
    {
        // For example, "Engine = <instance text> (Id: <guid>)", with StringHelper formatting a
        // null instance or Id.
        return StringHelper.FormatCurrentCulture("{0} = {1} (Id: {2})",
            Property.Name,
            StringHelper.ToString(Instance),
            StringHelper.ToString(Id));
    }
}
