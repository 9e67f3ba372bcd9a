using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Gives an enum member a display name read from a resource class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class LocalizableEnumMemberDisplayNameAttribute : LocalizableDisplayNameAttribute
    {
        /// <summary>
        /// Creates the attribute.
        /// </summary>
        /// <param name="resourceType">The resource class holding the display name.</param>
        /// <param name="resourceKey">The key of the display name in the resource class.</param>
        public LocalizableEnumMemberDisplayNameAttribute(Type resourceType, string resourceKey)
            : base(resourceType, resourceKey)
        {
        }
    }
}
