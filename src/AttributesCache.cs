using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Reads the custom attributes of members and types once and keeps them for the life of the process.
    /// Attributes are read through <see cref="Attribute.GetCustomAttributes(MemberInfo, Type, bool)"/>, so
    /// with <c>inherit</c> set the attributes of overridden properties and events count too.
    /// </summary>
    public static class AttributesCache
    {
        /// <summary>
        /// Attributes of each member, by member, attribute type asked for and inherit flag. Each array has
        /// the attribute type asked for as element type.
        /// </summary>
        private static readonly ConcurrentDictionary<(MemberInfo Member, Type AttributeType, bool Inherit), Array> Attributes =
            new ConcurrentDictionary<(MemberInfo, Type, bool), Array>();

        /// <summary>
        /// Gets the attribute of the given type carried by a member; the first one when it carries several.
        /// </summary>
        /// <typeparam name="T">The attribute type, derived types included.</typeparam>
        /// <param name="member">The member or type.</param>
        /// <param name="inherit"><c>true</c> to also search the ancestors of the member.</param>
        /// <returns>The attribute, or <c>null</c> when the member carries none.</returns>
        public static T Get<T>(MemberInfo member, bool inherit)
            where T : Attribute
        {
            var attributes = GetCached<T>(member, inherit);
            return attributes.Length > 0 ? attributes[0] : null;
        }

        /// <summary>
        /// Gets the attributes of the given type carried by a member.
        /// </summary>
        /// <typeparam name="T">The attribute type, derived types included.</typeparam>
        /// <param name="member">The member or type.</param>
        /// <param name="inherit"><c>true</c> to also search the ancestors of the member.</param>
        /// <returns>The attributes; an empty array when the member carries none.</returns>
        public static T[] GetAll<T>(MemberInfo member, bool inherit)
            where T : Attribute
        {
            var attributes = GetCached<T>(member, inherit);
            // A copy is returned, so callers cannot alter the cached array.
            return attributes.Length == 0 ? Array.Empty<T>() : (T[])attributes.Clone();
        }

        /// <summary>
        /// Gets all the custom attributes carried by a member.
        /// </summary>
        /// <param name="member">The member or type.</param>
        /// <param name="inherit"><c>true</c> to also search the ancestors of the member.</param>
        /// <returns>The attributes; an empty array when the member carries none.</returns>
        public static Attribute[] GetAll(MemberInfo member, bool inherit)
        {
            return GetAll<Attribute>(member, inherit);
        }

        /// <summary>
        /// Gets whether a member carries an attribute of the given type.
        /// </summary>
        /// <param name="member">The member or type.</param>
        /// <param name="attributeType">The attribute type, derived types included.</param>
        /// <param name="inherit"><c>true</c> to also search the ancestors of the member.</param>
        /// <returns><c>true</c> when the member carries such an attribute.</returns>
        public static bool IsDefined(MemberInfo member, Type attributeType, bool inherit)
        {
            ValidationHelper.IsNotNull(member, nameof(member));
            ValidationHelper.IsNotNull(attributeType, nameof(attributeType));

            return GetCached(member, attributeType, inherit).Length > 0;
        }

        /// <summary>
        /// Gets the cached attributes of a member as a typed array.
        /// </summary>
        private static T[] GetCached<T>(MemberInfo member, bool inherit)
            where T : Attribute
        {
            ValidationHelper.IsNotNull(member, nameof(member));

            return (T[])GetCached(member, typeof(T), inherit);
        }

        /// <summary>
        /// Gets the cached attributes of a member, reading them on first use.
        /// </summary>
        private static Array GetCached(MemberInfo member, Type attributeType, bool inherit)
        {
            return Attributes.GetOrAdd((member, attributeType, inherit), key =>
            {
                var found = Attribute.GetCustomAttributes(key.Member, key.AttributeType, key.Inherit);
                // Copied into an array of the attribute type itself, so the typed getters can cast it.
                var typed = Array.CreateInstance(key.AttributeType, found.Length);
                Array.Copy(found, typed, found.Length);
                return typed;
            });
        }
    }
}
