namespace FendaVia.Em2s.Graphs.Dgml
{
    /// <summary>
    /// A DGML category, written as a <c>Category</c> element and referenced by the links that belong
    /// to it.
    /// </summary>
    public sealed class DgmlCategory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DgmlCategory"/> class.
        /// </summary>
        /// <param name="id">The identifier that links use to refer to the category.</param>
        /// <param name="label">The text shown for the category.</param>
        /// <param name="isContainment">Whether the source of a link of this category contains its target.</param>
        public DgmlCategory(string id, string label, bool isContainment)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(id, nameof(id));

            Id = id;
            Label = label;
            IsContainment = isContainment;
        }

        /// <summary>
        /// Gets the identifier that links use to refer to the category.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets the text shown for the category.
        /// </summary>
        public string Label { get; }

        /// <summary>
        /// Gets a value indicating whether the source of a link of this category contains its target.
        /// </summary>
        public bool IsContainment { get; }
    }
}
