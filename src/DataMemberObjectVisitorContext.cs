/*
 * Decides which reflected members a visitor may discover: the Id member of any type that
 * implements IObjectBase, or any member ReflectionHelper reports as a data member. One shared
 * instance serves all callers.
 */
using System.Reflection;
using FendaVia.Em2s.Entities;

namespace FendaVia.Em2s {
    internal sealed class DataMemberObjectVisitorContext : IObjectVisitorContext {
        private static readonly PropertyInfo ObjectBaseId = ReflectionHelper.GetProperty<IObjectBase>(o => o.Id);
        private static readonly DataMemberObjectVisitorContext instance = new DataMemberObjectVisitorContext();

        private DataMemberObjectVisitorContext() {
        }

        public static DataMemberObjectVisitorContext Instance {
            get {
                return instance;
            }
        }

        public bool IsDiscoverable(MemberInfo member) {
            ValidationHelper.IsNotNull(member, "member");

            // Matching is by name against IObjectBase.Id on any type assignable to IObjectBase, so
            // Id counts even when it is not marked as a data member.
            if (typeof (IObjectBase).IsAssignableFrom(member.ReflectedType) && member.Name == ObjectBaseId.Name) {
                return true;
            }

            if (ReflectionHelper.IsDataMember(member)) {
                return true;
            }
            return false;
        }
    }
}
