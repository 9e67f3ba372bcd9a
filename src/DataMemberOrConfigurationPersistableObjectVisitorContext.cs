/*
 * Accepts a member when either the data-member context or the configuration-persistable context
 * accepts it, and skips the second check if the first succeeds. The constructor is private, so the
 * static Instance is the only instance.
 */
using System.Reflection;
using FendaVia.Em2s.Entities;

namespace FendaVia.Em2s {
    internal class DataMemberOrConfigurationPersistableObjectVisitorContext : IObjectVisitorContext {
        private DataMemberOrConfigurationPersistableObjectVisitorContext() {
        }

        public bool IsDiscoverable(MemberInfo member) {
            return DataMemberObjectVisitorContext.Instance.IsDiscoverable(member) || Configuration.ConfigurationPersistableObjectVisitorContext.Instance.IsDiscoverable(member);
        }

        public static DataMemberOrConfigurationPersistableObjectVisitorContext Instance { get; } = new DataMemberOrConfigurationPersistableObjectVisitorContext();
    }
}
