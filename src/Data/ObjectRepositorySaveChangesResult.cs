using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Data
{
    /// <summary>
    /// The result of one <see cref="ObjectRepository.SaveChanges"/> call: whether anything was
    /// written, and the ids of the objects in the order they were written.
    /// </summary>
    internal sealed class ObjectRepositorySaveChangesResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectRepositorySaveChangesResult"/> class.
        /// </summary>
        /// <param name="hasChanges">Whether changes were written and committed.</param>
        /// <param name="entitiesProcessOrder">The ids of the objects written, in order.</param>
        public ObjectRepositorySaveChangesResult(bool hasChanges, IEnumerable<Guid> entitiesProcessOrder)
        {
            ValidationHelper.IsNotNull(entitiesProcessOrder, nameof(entitiesProcessOrder));

            this.HasChanges = hasChanges;
            this.EntitiesProcessOrder = entitiesProcessOrder.ToReadOnlyCollection();
        }

        /// <summary>
        /// Gets a value indicating whether changes were written and committed.
        /// </summary>
        public bool HasChanges { get; }

        /// <summary>
        /// Gets the ids of the objects written, in the order they were written; an object written
        /// twice (inserted, then updated to restore a reference) is listed twice.
        /// </summary>
        public ReadOnlyCollection<Guid> EntitiesProcessOrder { get; }
    }
}
