using System;

namespace FendaVia.Em2s.Data
{
    /// <summary>
    /// Gives an entity reference back the id it has when the change is created, once a
    /// <see cref="RemoveEntityReferenceChange"/> has cleared it and the referenced object is written.
    /// </summary>
    internal sealed class RestoreEntityReferenceChange : IEntityReferenceChange
    {
        private readonly Guid? id;

        /// <summary>
        /// Initializes a new instance of the <see cref="RestoreEntityReferenceChange"/> class,
        /// keeping the current id of the reference.
        /// </summary>
        /// <param name="reference">The reference to restore.</param>
        public RestoreEntityReferenceChange(IEntityReference reference)
        {
            ValidationHelper.IsNotNull(reference, nameof(reference));

            this.Reference = reference;
            this.id = reference.Id;
        }

        /// <summary>
        /// Gets the reference to restore.
        /// </summary>
        public IEntityReference Reference { get; }

        /// <summary>
        /// Sets the kept id back on the reference.
        /// </summary>
        public void ApplyChange()
        {
            this.Reference.Id = this.id;
        }
    }
}
