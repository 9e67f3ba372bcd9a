using System;
using System.Reflection;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Defines a helper object to keep track of entity references among configuration entities.
    /// </summary>
    public sealed class EntityReferenceProperty
    {
        private readonly PropertyInfo property;
        private readonly IEntityReference reference;
        private readonly string path;

        /// <summary>
        /// Only references that are not embedded and that carry an id are accepted. Embedded
        /// entities are registered separately as entities.
        /// </summary>
        public EntityReferenceProperty(string path, PropertyInfo property, IEntityReference reference)
        {
            ValidationHelper.IsNotNull(path, nameof(path));
            ValidationHelper.IsNotNull(property, nameof(property));
            ValidationHelper.IsNotNull(reference, nameof(reference));

            // Checks the Id property of the reference itself, not only the reference object.
            ValidationHelper.IsNotNull(reference.Id, "Id");
            ValidationHelper.IsFalse<ArgumentException>(reference.IsEmbedded, "IsEmbedded");

            this.path = path;
            this.property = property;
            this.reference = reference;
        }

        /// <summary>
        /// Gets the path to the reference to be used when reporting errors to the user.
        /// </summary>
        public string Path
        {
            get { return path; }
        }

        /// <summary>
        /// Gets the <see cref="PropertyInfo"/> of the reference.
        /// </summary>
        public PropertyInfo Property
        {
            get { return property; }
        }

        /// <summary>
        /// Gets the entity reference.
        /// </summary>
        public IEntityReference Reference
        {
            get { return reference; }
        }

        /// <summary>
        /// Reads Id.Value, which is safe because the constructor required an id.
        /// </summary>
        public override string ToString() => StringHelper.FormatCurrentCulture("{0} (Id: {1})", new object[] { Path, Reference.Id.Value });
    }
}
