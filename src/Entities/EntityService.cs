/*
 * Answers entity queries. FindAsync finds the handler type registered for the query in
 * EntityServiceCache and creates it inside a new application context scope. It then runs the
 * handler and prepares each returned EntityBase: it sets the service provider, starts
 * initialization with a stateless loading context, attaches lazy reference resolution bound to the
 * scope's context, and fills values from the execution repository when the entity type has
 * execution-persistable properties. Handler lookup first walks the query type and its base types,
 * then picks a handler by entity type. When no handler matches the entity type exactly, it falls
 * back to a handler keyed by a generic parameter, closes it over TEntity and caches the result.
 */
namespace FendaVia.Em2s.Entities
{
    using Microsoft.Extensions.DependencyInjection;
    using FendaVia.Em2s.Execution;
    using FendaVia.Em2s.Runtime;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    internal class EntityService : IEntityService
    {
        private readonly IApplicationContext applicationContext;
        private readonly IExecutionRepository executionRepository;
        private readonly IRootServiceProvider rootServiceProvider;
        private readonly EntityServiceCache entityServiceCache;

        public EntityService(IApplicationContext applicationContext, IExecutionRepository executionRepository, IRootServiceProvider rootServiceProvider, EntityServiceCache entityServiceCache)
        {
            this.applicationContext = applicationContext;
            this.executionRepository = executionRepository;
            this.rootServiceProvider = rootServiceProvider;
            this.entityServiceCache = entityServiceCache;
        }

        public async Task<IReadOnlyList<TEntity>> FindAsync<TEntity>(IEntitiesQuery<TEntity> query) where TEntity : IEntityBase
        {
            using (var scope = applicationContext.CreateApplicationContextScope())
            {
                // Three cases raise the same exception: no handlers are registered for the query
                // type, none matches TEntity, or the created instance is not an
                // EntitiesQueryHandlerInternal<TEntity>.
                if (!TryGetQueriesHandlers<TEntity>(query, out var entitiesHandler) || !TryGetHandlerType<TEntity>(entitiesHandler, out var handlerType)
                    || ActivatorUtilities.CreateInstance(scope.ServiceProvider, handlerType) is not EntitiesQueryHandlerInternal<TEntity> handler)
                {
                    throw new InvalidOperationException($"The query {query.GetType().Name} has no query handler associated. You have to implement a query handler (by implementing EntitiesQueryHandler<{query.GetType().Name}, {typeof(TEntity).Name}>) and register it from your module");
                };

                var entities = await handler.InternalHandleAsync(query);
                // this is needed to be fully async and don't leave a claimed lock while iterating over entities in foreach
                await Task.Yield();

                var context = scope.ServiceProvider.GetRequiredService<IApplicationContext>();
                // One lazy strategy instance is shared by every entity in this result and uses the
                // scope's context.
                var entityReferenceResolutionStrategy = new EntityReferenceResolutionStrategy(EntityReferenceResolutionType.Lazy, context);

                var loadingContext = new StatelessSimulationLoadingContext(context);
                // Results that do not derive from EntityBase are returned unchanged, and the
                // handler's own list is returned with its entities modified in place.
                foreach (var entity in entities.OfType<EntityBase>())
                {
                    entity.SetServiceProvider(rootServiceProvider.ToEm2sServiceProvider());
                    entity.StartInitialization(loadingContext);
                    entity.SetEntityReferenceResolutionStrategy(entityReferenceResolutionStrategy);

                    if (entityServiceCache.HasExecutionPersistable(entity.GetType()))
                    {
                        executionRepository.Fill(entity);
                    }
                }

                return entities;
            }
        }

        /// <summary>
        /// An exact entity-type entry wins. Otherwise an entry keyed by a generic parameter T with
        /// a value such as Handler&lt;T&gt; becomes Handler&lt;Customer&gt; for TEntity Customer.
        /// That closed type is stored under Customer, so later calls find it directly.
        /// FirstOrDefault on an empty match gives a default pair whose Key is null, which the
        /// pattern rejects.
        /// </summary>
        private static bool TryGetHandlerType<TEntity>(ConcurrentDictionary<Type, Type> entitiesHandler, out Type handlerType) where TEntity : IEntityBase
        {
            var entityType = typeof(TEntity);
            if (entitiesHandler.TryGetValue(entityType, out handlerType))
            {
                return true;
            }
            if (entitiesHandler.FirstOrDefault(e => e.Key.IsGenericParameter) is { Key: not null, Value: var value })
            {
                handlerType = value.GetGenericTypeDefinition().MakeGenericType(typeof(TEntity));
                entitiesHandler[entityType] = handlerType;
                return true;
            }
            return false;
        }

        /// <summary>
        /// A query such as EntitiesByTypeQuery&lt;Customer&gt; is looked up as
        /// EntitiesByTypeQuery&lt;&gt;. Each base type is tried next, both as it is and by its
        /// generic definition, until the chain ends at null.
        /// </summary>
        private bool TryGetQueriesHandlers<TEntity>(IEntitiesQuery<TEntity> query, out ConcurrentDictionary<Type, Type> entitiesHandler) where TEntity : IEntityBase
        {
            entitiesHandler = null;
            var currentType = query.GetType();
            if (currentType.IsGenericType)
            {
                currentType = currentType.GetGenericTypeDefinition();
            }
            while (currentType != null)
            {
                if (entityServiceCache.TryGetValue(currentType, out entitiesHandler)
                    || (currentType.IsGenericType && entityServiceCache.TryGetValue(currentType.GetGenericTypeDefinition(), out entitiesHandler)))
                {
                    return true;
                }
                currentType = currentType.BaseType;
            }
            return false;
        }

        /// <summary>
        /// This is the loading context handed to query results. The application and any services
        /// are resolved from the scope's context on each access, and Entities always throws because
        /// no entity set exists here.
        /// </summary>
        private record StatelessSimulationLoadingContext(IApplicationContext Context) : ISimulationLoadingContext
        {
            public IExecutionApplication Application => Context.GetRequiredService<IExecutionApplication>();

            public Simulation Simulation => Context.Simulation;

            public ReadOnlyEntitySet Entities => throw new InvalidOperationException("Entities are not available any more in stateless mode");

            public object? TryGetService(Type serviceType)
            {
                return Context.GetService(serviceType);
            }
        }
    }
}
