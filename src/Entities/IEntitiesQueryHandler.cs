/*
 * Defines the handler hierarchy that EntityService instantiates. EntityService calls
 * InternalHandleAsync on EntitiesQueryHandlerInternal<TEntity>. EntitiesQueryHandler<TQuery,
 * TEntity> casts the query to TQuery and forwards it to HandleAsync.
 */
namespace FendaVia.Em2s.Entities
{
    public abstract class EntitiesQueryHandler<TQuery, TEntity> : EntitiesQueryHandlerInternal<TEntity> where TQuery : IEntitiesQuery<TEntity> where TEntity : IEntityBase
    {
        protected abstract Task<IReadOnlyList<TEntity>> HandleAsync(TQuery query);

        internal override Task<IReadOnlyList<TEntity>> InternalHandleAsync(IEntitiesQuery<TEntity> query)
        {
            // The cast throws InvalidCastException if the query passed in is not a TQuery.
            return HandleAsync((TQuery)query);
        }
    }

    public abstract class EntitiesQueryHandler
    {
        protected EntitiesQueryHandler()
        {
        }
    }

    public abstract class EntitiesQueryHandlerInternal<TEntity> : EntitiesQueryHandler where TEntity : IEntityBase
    {
        internal abstract Task<IReadOnlyList<TEntity>> InternalHandleAsync(IEntitiesQuery<TEntity> query);
    }

    /// <summary>
    /// This variant fixes the entity type to IEntityBase for queries over all entities.
    /// </summary>
    public abstract class EntitiesQueryHandler<TQuery> : EntitiesQueryHandler<TQuery, IEntityBase> where TQuery : IEntitiesQuery<IEntityBase>
    {
    }
}
