namespace FendaVia.Em2s.Data
{
    /// <summary>
    /// Clears the id of an entity reference before its owner is written, so the owner is written
    /// without pointing at an object that is not written yet, or no longer exists.
    /// </summary>
    internal sealed class RemoveEntityReferenceChange : IEntityReferenceChange
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveEntityReferenceChange"/> class.
        /// </summary>
        /// <param name="reference">The reference to clear.</param>
        public RemoveEntityReferenceChange(IEntityReference reference)
        {
            ValidationHelper.IsNotNull(reference, nameof(reference));

            this.Reference = reference;
        }

        /// <summary>
        /// Gets the reference to clear.
        /// </summary>
        public IEntityReference Reference { get; }

        /// <summary>
        /// Clears the id of the reference.
        /// </summary>
        public void ApplyChange()
        {
            this.Reference.Id = null;
        }
    }
}
