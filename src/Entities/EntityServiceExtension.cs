/*
 * Provides convenience overloads over IEntityService.FindAsync: querying by a generic entity type,
 * by a runtime Type through reflection, or by id. It also offers blocking forms that run through
 * AsyncHelper.RunSynchronously.
 */
using System.Collections;
using System.Reflection;

namespace FendaVia.Em2s.Entities
{
    public static class EntityServiceExtension
    {
        /// <summary>
        /// This resolves to the generic method definition, which is closed per entity type before
        /// each invocation.
        /// </summary>
        private static readonly MethodInfo IEntityServiceFindAsyncMethod = typeof(IEntityService).GetMethod("FindAsync");

        public static async Task<IReadOnlyList<TEntity>> FindAsync<TEntity>(this IEntityService entityService) where TEntity : IEntityBase
        {
            return (await entityService.FindAsync<TEntity>(new EntitiesByTypeQuery<TEntity>())).ToList();
        }

        public static async Task<IReadOnlyList<TResult>> FindAsync<TResult>(this IEntityService entityService, Type entityType)
        {
            // The query is built as EntitiesByTypeQuery of entityType, the call is invoked by
            // reflection, and Result is read once the task has been awaited. Each item is cast to
            // TResult, so an item that does not fit TResult throws InvalidCastException.
            var query = Activator.CreateInstance(typeof(EntitiesByTypeQuery<>).MakeGenericType(entityType));

            var methodType = IEntityServiceFindAsyncMethod.MakeGenericMethod(entityType);
            var task = (Task)methodType.Invoke(entityService, new[] { query });
            await task;

            return ((IEnumerable)methodType.ReturnType.GetProperty("Result").GetValue(task)).Cast<TResult>().ToArray();
        }

        public static async Task<T?> FindByIdAsync<T>(this IEntityService entityService, Guid id) where T : IEntityBase
        {
            // SingleOrDefault returns default when nothing matches and throws
            // InvalidOperationException when more than one entity has the id.
            return (await entityService.FindAsync(new EntityByIdQuery<T>(id))).SingleOrDefault();
        }

        public static T? FindById<T>(this IEntityService entityService, Guid id) where T : IEntityBase
        {
            return AsyncHelper.RunSynchronously(() => entityService.FindAsync(new EntityByIdQuery<T>(id))).SingleOrDefault();
        }

        public static IReadOnlyList<TEntity> FindSync<TEntity>(this IEntityService entityService, IEntitiesQuery<TEntity> query) where TEntity : IEntityBase
        {
            return AsyncHelper.RunSynchronously(() => entityService.FindAsync(query));
        }
    }
}
