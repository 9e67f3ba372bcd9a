using System;
using System.ComponentModel.DataAnnotations;

namespace FendaVia.Em2s.DataAnnotations
{
    /// <summary>
    /// Requires a time span greater than zero, or not less than zero when <see cref="AllowZero"/> is set.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class PositiveTimeSpanAttribute : ValidationAttribute
    {
        /// <summary>
        /// Creates the attribute.
        /// </summary>
        public PositiveTimeSpanAttribute()
            : base("The field {0} must be a positive time span.")
        {
        }

        /// <summary>
        /// Gets or sets whether a zero time span is valid.
        /// </summary>
        public bool AllowZero { get; set; }

        /// <inheritdoc />
        public override bool IsValid(object value)
        {
            return value is not TimeSpan span || span > TimeSpan.Zero || (this.AllowZero && span == TimeSpan.Zero);
        }
    }
}
