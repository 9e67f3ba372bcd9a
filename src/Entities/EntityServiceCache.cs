/*
 * Builds two read-only lookups at construction, from handler registrations and model metadata, for
 * EntityService to consult. Query handlers are indexed first by query type, using the generic
 * definition for generic queries, and then by entity type. The cache also records which CLR types
 * have at least one execution-persistable property.
 */
using FendaVia.Em2s.Metadata;
using System.Collections.Concurrent;

namespace FendaVia.Em2s.Entities
{
    internal class EntityServiceCache
    {
        private readonly HashSet<Type> typesWithExecutionPersistable;
        private readonly ConcurrentDictionary<Type, ConcurrentDictionary<Type, Type>> entitiesQueriesHandlers = new();

        public EntityServiceCache(IEnumerable<EntitiesQueryHandlerRegistration> queryHandlersRegistrations, IModelMetadata modelMetadata)
        {
            foreach (var registration in queryHandlersRegistrations)
            {
                var queryType = registration.QueryType;
                if (queryType.IsGenericType)
                {
                    queryType = queryType.GetGenericTypeDefinition();
                }
                // When two registrations share a query type and entity type, TryAdd keeps the
                // first one and ignores the rest.
                entitiesQueriesHandlers.GetOrAdd(queryType, new ConcurrentDictionary<Type, Type>())
                    .TryAdd(registration.EntityType, registration.HandlerType);
            }
            // The match is on the exact CLR type, so a type that does not appear in the metadata
            // itself is not included.
            typesWithExecutionPersistable = modelMetadata.Types
                .Where(t => t.Properties.Any(p => p.IsExecutionPersistable))
                .Select(t => t.ClrType)
                .ToHashSet();
        }

        public bool HasExecutionPersistable(Type entityType)
        {
            return typesWithExecutionPersistable.Contains(entityType);
        }

        public bool TryGetValue(Type currentType, out ConcurrentDictionary<Type, Type> entitiesHandler)
        {
            // This hands out the inner dictionary itself, which EntityService writes closed
            // generic handler types into.
            return entitiesQueriesHandlers.TryGetValue(currentType, out entitiesHandler);
        }
    }
}
