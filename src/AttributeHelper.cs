using System;
using System.ComponentModel;
using System.Reflection;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Reads display names from the attributes of members and types.
    /// </summary>
    public static class AttributeHelper
    {
        /// <summary>
        /// Gets the display name of a member: the resource text named by its
        /// <see cref="LocalizableDisplayNameAttribute"/>, else the text of its <see cref="DisplayNameAttribute"/>,
        /// else the member name. Attributes of overridden members count.
        /// </summary>
        /// <param name="member">The member.</param>
        /// <returns>The display name.</returns>
        public static LocalizableString GetDisplayName(MemberInfo member)
        {
            ValidationHelper.IsNotNull(member, nameof(member));

            var localizableDisplayName = AttributesCache.Get<LocalizableDisplayNameAttribute>(member, true);
            if (localizableDisplayName != null)
            {
                return LocalizableString.FromResource(localizableDisplayName.ResourceType, localizableDisplayName.ResourceKey);
            }

            var displayName = AttributesCache.Get<DisplayNameAttribute>(member, true);
            if (displayName != null && !string.IsNullOrWhiteSpace(displayName.DisplayName))
            {
                return LocalizableString.FromString(displayName.DisplayName);
            }

            return LocalizableString.FromString(member.Name);
        }

        /// <summary>
        /// Gets the display name of a type: the resource text named by its
        /// <see cref="LocalizableDisplayNameAttribute"/>, else the text of its <see cref="DisplayNameAttribute"/>,
        /// else the type name without namespace. Attributes of base types count.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The display name.</returns>
        public static LocalizableString GetDisplayName(this Type type)
        {
            ValidationHelper.IsNotNull(type, nameof(type));

            return GetDisplayName((MemberInfo)type);
        }
    }
}
