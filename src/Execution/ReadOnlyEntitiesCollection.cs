using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// Represents a read only collection of <see cref="EntityBase"/>.
/// </summary>
public class ReadOnlyEntitiesCollection : ReadOnlyCollection<EntityBase>, IReadOnlyEntitiesCollection
{
    /// <summary>
    /// Initializes a new instance of the ReadOnlyEntitiesCollection class.
    /// </summary>
    /// <param name="list">The list.</param>
    public ReadOnlyEntitiesCollection(IList<EntityBase> list)
        : base(list)
    {
    }

    /// <summary>
    /// Filter the entities on the specified type.
    /// </summary>
    /// <typeparam name="T">The entity type.</typeparam>
    /// <returns>The entities data.</returns>
    public IEnumerable<T> OfType<T>()
      where T : IEntityBase
    {
        // Casting to object first lets OfType test each element against T, which may be an
        // interface not derived from EntityBase; ToArray fixes the result, so later changes to the
        // list are not seen.
        return this.Cast<object>().OfType<T>().ToArray();
    }
}
