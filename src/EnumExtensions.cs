using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Extension methods for enum values.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Gets the display name of an enum value, from its <see cref="LocalizableEnumMemberDisplayNameAttribute"/> or else its name.
        /// </summary>
        /// <param name="value">The enum value.</param>
        /// <returns>The display name.</returns>
        public static LocalizableString GetDisplayValue(this Enum value)
        {
            ValidationHelper.IsNotNull(value, nameof(value));
            var field = value.GetType().GetField(value.ToString());
            return field == null ? LocalizableString.FromString(value.ToString()) : AttributeHelper.GetDisplayName(field);
        }
    }
}
