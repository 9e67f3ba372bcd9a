using System;
using System.ComponentModel.DataAnnotations;

namespace FendaVia.Em2s.DataAnnotations
{
    /// <summary>
    /// Refuses one given value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class NotEqualToValueAttribute : ValidationAttribute
    {
        /// <summary>
        /// Creates the attribute.
        /// </summary>
        /// <param name="value">The refused value.</param>
        public NotEqualToValueAttribute(object value)
            : base("The field {0} must not be equal to {1}.")
        {
            this.Value = value;
        }

        /// <summary>
        /// Gets the refused value.
        /// </summary>
        public object Value { get; }

        /// <inheritdoc />
        public override bool IsValid(object value)
        {
            return !Equals(value, this.Value);
        }

        /// <inheritdoc />
        public override string FormatErrorMessage(string name)
        {
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, this.ErrorMessageString, name, this.Value);
        }
    }
}
