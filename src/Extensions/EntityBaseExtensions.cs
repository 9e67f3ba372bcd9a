/*
 * Compares two entities with a default-configured ObjectComparer and turns each reported
 * difference into an EntityPropertyChange. The method is an iterator, so no comparison runs until
 * the result is enumerated.
 */
using FendaVia.Em2s.Entities;

namespace FendaVia.Em2s.Extensions;

public static class EntityBaseExtensions
{
    /// <summary>
    /// Gets entity properties changes.
    /// </summary>
    /// <returns>Entity properties changes.</returns>
    public static IEnumerable<EntityPropertyChange> GetEntityPropertiesChanges(this IEntityBase entityBase, IEntityBase other)
    {
        ObjectComparer comparer = new(new ObjectComparerOptions());
        ObjectComparerResults comparerResult = comparer.Compare(entityBase, other, DataMemberOrConfigurationPersistableObjectVisitorContext.Instance);
        foreach (ObjectComparerDifference objectComparerDifference in comparerResult.Differences)
        {
            yield return new EntityPropertyChange(objectComparerDifference);
        }
    }
}
