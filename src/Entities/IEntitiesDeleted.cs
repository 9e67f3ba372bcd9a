/*
 * Internal bus event carrying event info for each deleted entity.
 */
using Lordetro.Em2s.Bus;

namespace FendaVia.Em2s.Entities
{
    public interface IEntitiesDeleted : IInternalEvent
    {
        EntityEventInfo[] Entities { get; }
    }
}
