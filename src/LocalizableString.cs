using System;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace FendaVia.Em2s
{
    /// <summary>
    /// A text that is either given as it is, or read from a resource class in the current UI culture each time its value is asked.
    /// </summary>
    public sealed class LocalizableString
    {
        /// <summary>
        /// The plain text, when the string is not read from resources.
        /// </summary>
        private readonly string text;

        /// <summary>
        /// The resource class holding the text, or <c>null</c>.
        /// </summary>
        private readonly Type resourceType;

        /// <summary>
        /// The key of the text in the resource class.
        /// </summary>
        private readonly string resourceKey;

        private LocalizableString(string text, Type resourceType, string resourceKey)
        {
            this.text = text;
            this.resourceType = resourceType;
            this.resourceKey = resourceKey;
        }

        /// <summary>
        /// Creates a localizable string holding a plain text.
        /// </summary>
        /// <param name="value">The text.</param>
        /// <returns>The localizable string.</returns>
        public static LocalizableString FromString(string value)
        {
            return new LocalizableString(value, null, null);
        }

        /// <summary>
        /// Creates a localizable string read from a generated resource class.
        /// </summary>
        /// <param name="resourceType">The resource class, public or not, exposing a static <c>ResourceManager</c>.</param>
        /// <param name="resourceKey">The key of the text.</param>
        /// <returns>The localizable string.</returns>
        public static LocalizableString FromResource(Type resourceType, string resourceKey)
        {
            ValidationHelper.IsNotNull(resourceType, nameof(resourceType));
            ValidationHelper.IsNotNullOrWhiteSpace(resourceKey, nameof(resourceKey));
            return new LocalizableString(null, resourceType, resourceKey);
        }

        /// <summary>
        /// Gets the text in the current UI culture; the key itself when the resources do not hold it.
        /// </summary>
        public string Value => this.GetValue(CultureInfo.CurrentUICulture);

        /// <summary>
        /// Gets the text in a given culture; the key itself when the resources do not hold it.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <returns>The text.</returns>
        public string GetValue(CultureInfo culture)
        {
            if (this.resourceType == null)
            {
                return this.text;
            }

            var manager = (ResourceManager)this.resourceType
                .GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                ?.GetValue(null);
            return manager?.GetString(this.resourceKey, culture) ?? this.resourceKey;
        }

        /// <summary>
        /// Gets the text in the current UI culture.
        /// </summary>
        /// <param name="value">The localizable string.</param>
        public static implicit operator string(LocalizableString value)
        {
            return value?.Value;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return this.Value;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is LocalizableString other && string.Equals(this.Value, other.Value, StringComparison.Ordinal);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return this.Value?.GetHashCode() ?? 0;
        }
    }
}
