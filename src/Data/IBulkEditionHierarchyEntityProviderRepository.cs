/*
 * Declares an asynchronous lookup that returns descendant entity ids for a set of types under an
 * optional hierarchy entity id, honoring a cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Em2s.Data
{
    public interface IBulkEditionHierarchyEntityProviderRepository
    {
        Task<BulkEditionDescendentEntitiesResponse> GetAllDescendentEntitiesIdsAsync(IEnumerable<Type> types, Guid? hierarchyEntityId, CancellationToken cancellationToken);
    }
}
