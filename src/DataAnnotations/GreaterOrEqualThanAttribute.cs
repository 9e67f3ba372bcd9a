using System;
using System.ComponentModel.DataAnnotations;

namespace FendaVia.Em2s.DataAnnotations
{
    /// <summary>
    /// Requires a value not less than the value of another property of the same object; a missing value on either side passes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class GreaterOrEqualThanAttribute : ValidationAttribute
    {
        /// <summary>
        /// Creates the attribute.
        /// </summary>
        /// <param name="otherPropertyName">The name of the property compared with.</param>
        public GreaterOrEqualThanAttribute(string otherPropertyName)
            : base("The field {0} must be greater than or equal to {1}.")
        {
            this.OtherPropertyName = otherPropertyName;
        }

        /// <summary>
        /// Gets the name of the property compared with.
        /// </summary>
        public string OtherPropertyName { get; }

        /// <inheritdoc />
        public override bool RequiresValidationContext => true;

        /// <inheritdoc />
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var other = validationContext.ObjectType.GetProperty(this.OtherPropertyName)?.GetValue(validationContext.ObjectInstance);
            if (value is IComparable comparable && other != null && comparable.CompareTo(other) < 0)
            {
                return new ValidationResult(
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, this.ErrorMessageString, validationContext.DisplayName, this.OtherPropertyName),
                    validationContext.MemberName == null ? null : new[] { validationContext.MemberName });
            }

            return ValidationResult.Success;
        }
    }
}
