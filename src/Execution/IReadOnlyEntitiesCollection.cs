/*
 * Read-only list of entities that can also be filtered by entity type.
 */
using System.Collections.Generic;

namespace FendaVia.Em2s.Execution
{
    public interface IReadOnlyEntitiesCollection : IReadOnlyList<EntityBase>
    {
        IEnumerable<T> OfType<T>() where T : IEntityBase;
    }
}
