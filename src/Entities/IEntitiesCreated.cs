/*
 * Internal bus event carrying event info for each created entity.
 */
using Lordetro.Em2s.Bus;

namespace FendaVia.Em2s.Entities
{
    public interface IEntitiesCreated : IInternalEvent
    {
        EntityEventInfo[] Entities { get; }
    }
}
