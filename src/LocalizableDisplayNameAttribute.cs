using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Gives a type or a member a display name read from a resource class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class LocalizableDisplayNameAttribute : Attribute
    {
        /// <summary>
        /// Creates the attribute.
        /// </summary>
        /// <param name="resourceType">The resource class holding the display name.</param>
        /// <param name="resourceKey">The key of the display name in the resource class.</param>
        public LocalizableDisplayNameAttribute(Type resourceType, string resourceKey)
        {
            ValidationHelper.IsNotNull(resourceType, nameof(resourceType));
            ValidationHelper.IsNotNullOrWhiteSpace(resourceKey, nameof(resourceKey));
            this.ResourceType = resourceType;
            this.ResourceKey = resourceKey;
        }

        /// <summary>
        /// Gets the resource class holding the display name.
        /// </summary>
        public Type ResourceType { get; }

        /// <summary>
        /// Gets the key of the display name in the resource class.
        /// </summary>
        public string ResourceKey { get; }

        /// <summary>
        /// Gets the display name, read in the current UI culture.
        /// </summary>
        public LocalizableString LocalizableDisplayName => LocalizableString.FromResource(this.ResourceType, this.ResourceKey);
    }
}
