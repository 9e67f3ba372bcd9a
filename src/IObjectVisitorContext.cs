/*
 * Tells an object visitor whether a given member should be discovered.
 */
using System.Reflection;

namespace FendaVia.Em2s
{
    public interface IObjectVisitorContext
    {
        bool IsDiscoverable(MemberInfo member);
    }
}
