/*
 * Internal bus event carrying event info for each updated entity.
 */
using Lordetro.Em2s.Bus;

namespace FendaVia.Em2s.Entities
{
    public interface IEntitiesUpdated : IInternalEvent
    {
        EntityEventInfo[] Entities { get; }
    }
}
