/*
 * Pairs an entity with the non-empty list of its references that could not be resolved, as built
 * by EntityReferenceResolver.GetMissingReferences.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Defines an entity with associated references that are missing.
    /// </summary>
    public sealed class EntityReferencesMissing
    {
        private readonly EntityBase entity;
        private readonly ReadOnlyCollection<EntityReferenceMissing> missingReferences;

        internal EntityReferencesMissing(EntityBase entity, IList<EntityReferenceMissing> missingReferences)
        {
            ValidationHelper.IsNotNull(entity, nameof(entity));
            ValidationHelper.IsNotNull(missingReferences, nameof(missingReferences));
			// An entity is reported only when it has at least one missing reference, so an empty
			// list is rejected.
			ContractReboot.Requires<ArgumentException>(missingReferences.Count > 0);

			this.entity = entity;
            // Wraps the given list rather than copying it, so changes to that list show through
            // MissingReferences.
            this.missingReferences = new ReadOnlyCollection<EntityReferenceMissing>(missingReferences);
        }

        /// <summary>
        /// Gets the entity.
        /// </summary>
        public EntityBase Entity
        {
            get { return entity; }
        }

        /// <summary>
        /// Gets missing references.
        /// </summary>
        public ReadOnlyCollection<EntityReferenceMissing> MissingReferences
        {
            get { return missingReferences; }
        }

        public override string ToString()
        {
            // Uses the entity's name for display.
            return entity.Name;
        }
    }
}
