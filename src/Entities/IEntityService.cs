/*
 * Runs a typed entity query asynchronously and returns the matches as a read-only list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FendaVia.Em2s.Entities
{
    public interface IEntityService
    {
        Task<IReadOnlyList<TEntity>> FindAsync<TEntity>(IEntitiesQuery<TEntity> query)
            where TEntity : IEntityBase;
    }
}
