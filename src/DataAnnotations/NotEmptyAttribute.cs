using System;
using System.Collections;
using System.ComponentModel.DataAnnotations;

namespace FendaVia.Em2s.DataAnnotations
{
    /// <summary>
    /// Requires a text, a collection or an entity reference that is not empty.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class NotEmptyAttribute : ValidationAttribute
    {
        /// <summary>
        /// Creates the attribute.
        /// </summary>
        public NotEmptyAttribute()
            : base("The field {0} must not be empty.")
        {
        }

        /// <inheritdoc />
        public override bool IsValid(object value)
        {
            return value switch
            {
                null => false,
                string text => text.Length > 0,
                IEntityReference reference => reference.Id.HasValue,
                IEnumerable items => items.GetEnumerator().MoveNext(),
                _ => true,
            };
        }
    }
}
