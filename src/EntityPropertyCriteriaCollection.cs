using System.Collections.ObjectModel;

namespace FendaVia.Em2s;

/// <summary>
/// Stores <see cref="EntityPropertyCriteria"/> objects.
/// </summary>
internal sealed class EntityPropertyCriteriaCollection : Collection<EntityPropertyCriteria>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="EntityPropertyCriteriaCollection"/> class.
    /// </summary>
    internal EntityPropertyCriteriaCollection()
    {
    }

    /// <summary>
    /// Inserts an element into the Collection at the specified index.
    /// </summary>
    /// <param name="index">The zero-based index at which item should be inserted.</param>
    /// <param name="item">The object to insert.</param>
    /// <exception cref="System.ArgumentNullException">item</exception>
    protected override void InsertItem(int index, EntityPropertyCriteria item)
    {
        // Add, Insert and the indexer all go through InsertItem or SetItem, so no null criterion
        // can enter the collection.
        if (item == null)
        {
            throw new System.ArgumentNullException(nameof(item));
        }
            
        base.InsertItem(index, item);            
    }

    /// <summary>
    /// Replaces the element at the specified index.
    /// </summary>
    /// <param name="index">The zero-based index of the element to replace.</param>
    /// <param name="item">The new value for the element at the specified index.</param>
    /// <exception cref="System.ArgumentNullException">item</exception>
    protected override void SetItem(int index, EntityPropertyCriteria item)
    {
        if (item == null)
        {
            throw new System.ArgumentNullException(nameof(item));
        }

        base.SetItem(index, item);            
    }
}
