/*
 * Decides which members an object visitor discovers: a member qualifies when
 * ConfigurationPersistableAttribute is defined on it, inherited definitions included. One shared
 * instance caches each answer per MemberInfo in a ConcurrentDictionary, so repeated queries skip
 * the attribute lookup; concurrent first calls may run the lookup more than once, but one result
 * is kept.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace FendaVia.Em2s.Configuration
{
    public sealed class ConfigurationPersistableObjectVisitorContext : IObjectVisitorContext
    {
        private static readonly ConfigurationPersistableObjectVisitorContext instance = new ConfigurationPersistableObjectVisitorContext();

        private readonly ConcurrentDictionary<MemberInfo, Boolean> attributes;

        /// <summary>
        /// Private, so Instance is the only object and its cache is shared by all callers.
        /// </summary>
        private ConfigurationPersistableObjectVisitorContext()
        {
            attributes = new ConcurrentDictionary<MemberInfo, Boolean>();
        }

        public static ConfigurationPersistableObjectVisitorContext Instance
        {
            get
            {
                return instance;
            }
        }

        public Boolean IsDiscoverable(MemberInfo member)
        {
            ValidationHelper.IsNotNull(member, "member");
            return attributes.GetOrAdd(member, IsDiscoverableInternal);
        }

        private static Boolean IsDiscoverableInternal(MemberInfo member)
        {
            return AttributesCache.IsDefined(member, typeof(ConfigurationPersistableAttribute), true);
        }
    }
}
