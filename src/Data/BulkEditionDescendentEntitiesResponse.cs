/*
 * Holds the descendant entity ids of a bulk edit; IsEmpty reports none.
 */
namespace FendaVia.Em2s.Data;

public record BulkEditionDescendentEntitiesResponse(IReadOnlyCollection<Guid> DescendentEntitiesIds)
{

    public bool IsEmpty => !DescendentEntitiesIds.Any();

}
