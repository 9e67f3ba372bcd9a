/*
 * Describes one reference from an entity whose target could not be found, either by the target's
 * Guid or, in the obsolete form, by the values of a unique constraint. Both kinds keep the
 * unresolved IEntityReference for internal use and expose the key that was looked for, which
 * ToString renders for messages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Defines a reference to a target entity that is missing.
    /// </summary>
    public abstract class EntityReferenceMissing
    {
        /// <summary>
        /// This is the reference that failed to resolve; being internal, it leaves outside callers
        /// only the key exposed by the subclasses.
        /// </summary>
        private readonly IEntityReference reference;

        internal EntityReferenceMissing(IEntityReference reference)
        {
            ValidationHelper.IsNotNull(reference, nameof(reference));

            this.reference = reference;
        }

        internal IEntityReference Reference
        {
            get { return reference; }
        }
    }

    /// <summary>
    /// Defines a reference to a missing key (Guid) of a target entity.
    /// </summary>
    public sealed class EntityReferenceMissingKeyId : EntityReferenceMissing
    {
        private readonly Guid id;

        /// <summary>
        /// Checks reference again after the base constructor has already checked it, and requires
        /// id to pass IsValidId.
        /// </summary>
        internal EntityReferenceMissingKeyId(IEntityReference reference, Guid id) : base(reference)
        {
            ValidationHelper.IsNotNull(reference, nameof(reference));
            ValidationHelper.IsValidId(id, nameof(id));

            this.id = id;
        }

        public Guid Id
        {
            get { return id; }
        }

        /// <summary>
        /// Renders the Guid in its default format.
        /// </summary>
        public override string ToString() => $"{Id}";
    }

    /// <summary>
    /// Defines a reference to a missing unique key (based on the <see cref="ConfigurationCacheAttribute"/>) of a 
    /// target entity.
    /// </summary>
    [Obsolete("Use the validation EntityBase.OnValidateVersionContext() or IConfigurationVersionValidator features instead.")]
    public sealed class EntityReferenceMissingUniqueKey : EntityReferenceMissing
    {
        private readonly UniqueConstraint constraint;
        private readonly ReadOnlyCollection<PropertyValue> values;

        [Obsolete("Use the validation EntityBase.OnValidateVersionContext() or IConfigurationVersionValidator features instead.")]
        internal EntityReferenceMissingUniqueKey(IEntityReference reference, UniqueConstraint constraint, IList<PropertyValue> values) : base(reference)
        {
            ValidationHelper.IsNotNull(constraint, nameof(constraint));
            ValidationHelper.AllItemsAreNotNull(values, nameof(values));

            this.constraint = constraint;
            // ReadOnlyCollection wraps the caller's list rather than copying it, so later changes
            // to that list show through Values.
            this.values = new ReadOnlyCollection<PropertyValue>(values);
        }

        [Obsolete("Use the validation EntityBase.OnValidateVersionContext() or IConfigurationVersionValidator features instead.")]
        public UniqueConstraint Constraint
        {
            get { return constraint; }
        }

        [Obsolete("Use the validation EntityBase.OnValidateVersionContext() or IConfigurationVersionValidator features instead.")]
        public ReadOnlyCollection<PropertyValue> Values
        {
            get { return values; }
        }

		/// <summary>
		/// Builds "Name: (v1, v2, ...)" from the constraint name and the values in order; for a
		/// constraint named Code with two values the text reads Code: (v1, v2). Values[0] is read
		/// before the loop, so at least one value is required and an empty list throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append('(');
            builder.Append(StringHelper.ToString(Values[0].Value));
            for (int i = 1; i < Values.Count; ++i)
            {
                builder.Append(", ");
                builder.Append(StringHelper.ToString(Values[i].Value));
            }
            builder.Append(')');

            return StringHelper.FormatCurrentCulture("{0}: {1}", new object[] { Constraint.Name, builder });
        }
    }
}
