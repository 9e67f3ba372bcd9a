/*
 * A query for entities of the listed types, optionally narrowed by ParentEntityId. AddEntityType
 * appends types and returns the same instance for chaining.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Entities;

public class EntitiesHierarchyQuery : IEntitiesQuery<IEntityBase>
{
    private readonly List<Type> entityTypes = new();

    public EntitiesHierarchyQuery()
    {
        // This is a read-only view over the list, so later AddEntityType calls show through it.
        EntityTypes = new ReadOnlyCollection<Type>(entityTypes);
    }

    public IReadOnlyList<Type> EntityTypes { get; }

    public Guid? ParentEntityId { get; init; }

    public EntitiesHierarchyQuery AddEntityType(params Type[] types)
    {
        entityTypes.AddRange(types);
        return this;
    }

    public EntitiesHierarchyQuery AddEntityType<TEntity>()
    {
        return AddEntityType(typeof(TEntity));
    }
}
