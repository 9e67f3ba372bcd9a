/*
 * Helpers on IEntityStore for finding entities by id, type or singleton type, and for adding
 * entities in bulk. The id lookups all end in the generic GetEntity overload with a not-found
 * flag, and the Try variants pass false to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.Execution
{
    public static class EntityStoreExtensions
    {
        public static EntityBase GetEntity(this IEntityStore entityStore, Guid id)
        {
            ValidationHelper.IsNotNull(entityStore, nameof(entityStore));
            ValidationHelper.IsValidId(id, nameof(id));
            return GetEntity<EntityBase>(entityStore, id);
        }

        public static EntityBase GetEntity(this IEntityStore entityStore, Guid id, bool throwExceptionIfNotFound)
        {
            ValidationHelper.IsNotNull(entityStore, nameof(entityStore));
            ValidationHelper.IsValidId(id, nameof(id));
            return GetEntity<EntityBase>(entityStore, id, throwExceptionIfNotFound);
        }

        public static TEntity GetEntity<TEntity>(this IEntityStore entityStore, Guid id)
            where TEntity : class, IEntityBase
        {
            ValidationHelper.IsNotNull(entityStore, nameof(entityStore));
            ValidationHelper.IsValidId(id, nameof(id));
            return GetEntity<TEntity>(entityStore, id, true);
        }

        /// <summary>
        /// A missing id returns null only when throwExceptionIfNotFound is false, otherwise it
        /// throws InvalidOperationException. An entity of the wrong type always throws, whatever
        /// the flag.
        /// </summary>
        public static TEntity GetEntity<TEntity>(this IEntityStore entityStore, Guid id, bool throwExceptionIfNotFound)
            where TEntity : class, IEntityBase
        {
            ValidationHelper.IsNotNull(entityStore, nameof(entityStore));
            ValidationHelper.IsValidId(id, nameof(id));
            IEntityBase entity = entityStore.GetEntityById(id);
            if (entity == null)
            {
                if (!throwExceptionIfNotFound)
                {
                    return null;
                }

                throw new InvalidOperationException(StringHelper.FormatCurrentCulture(ExecutionResources.EntityNotFound, id));
            }

            if (!(entity is TEntity val))
            {
                throw new InvalidOperationException(StringHelper.FormatCurrentCulture(ExecutionResources.InvalidEntityType, id, typeof(TEntity).Name, entity.GetType().Name));
            }

            return val;
        }

        public static void AddEntity<TEntity>(this IEntityStore entityStore, IEnumerable<TEntity> entities)
            where TEntity : EntityBase
        {
            ValidationHelper.IsNotNull(entityStore, nameof(entityStore));
            // The whole sequence is checked for null items before the first AddEntity call.
            ValidationHelper.AllItemsAreNotNull(entities, nameof(entities));
            foreach (TEntity entity in entities)
            {
                entityStore.AddEntity(entity);
            }
        }

        public static TEntity GetSingleton<TEntity>(this IEntityStore entityStore) where TEntity : EntityBase
        {
            ValidationHelper.IsNotNull(entityStore, nameof(entityStore));
            // The `as` cast cannot yield null here, because GetSingleton either throws or returns
            // an entity of exactly that type.
            return GetSingleton(entityStore, typeof(TEntity)) as TEntity;
        }

        public static EntityBase GetSingleton(this IEntityStore entityStore, Type entityType)
        {
            ValidationHelper.IsNotNull(entityStore, nameof(entityStore));
            EntityBase result;
            // A ReadOnlyEntitySet answers through its own TryGetSingleton. Other sets are scanned
            // for entities whose runtime type equals entityType exactly, so subclasses do not
            // count.
            if (entityStore.Entities is ReadOnlyEntitySet readOnlyEntities)
            {
                result = readOnlyEntities.TryGetSingleton(entityType);
                if (result == null)
                {
                    throw new ArgumentException(StringHelper.FormatCurrentUICulture(ExecutionResources.ZeroMoreOneSingletonEntityFound, entityType.Name), nameof(entityType));
                }
            }
            else
            {
                // Take(2) ends the scan at a second match: zero matches or two matches both throw,
                // and only exactly one is returned.
                EntityBase[] array = entityStore.Entities.Where((EntityBase e) => e.GetType() == entityType).Take(2).ToArray();
                if (array.Length != 1)
                {
                    throw new ArgumentException(StringHelper.FormatCurrentUICulture(ExecutionResources.ZeroMoreOneSingletonEntityFound, entityType.Name), nameof(entityType));
                }

                result = array[0];
            }

            return result;
        }

        public static IReadOnlyList<TEntity> GetAll<TEntity>(this IEntityStore entityStore) where TEntity : IEntityBase
        {
            ValidationHelper.IsNotNull(entityStore, nameof(entityStore));
            // Cast throws InvalidCastException if any returned entity is not a TEntity, and the
            // result is copied into a new array.
            return (from c in GetAll(entityStore, typeof(TEntity)).Cast<TEntity>()
                    select c).ToArray();
        }

        public static IReadOnlyList<EntityBase> GetAll(this IEntityStore entityStore, Type entityType)
        {
            ValidationHelper.IsNotNull(entityStore, nameof(entityStore));
            ValidationHelper.IsNotNull(entityType, nameof(entityType));
            return entityStore.GetEntities(entityType);
        }

        public static IReadOnlyList<TEntity> GetEntities<TEntity>(this IEntityStore entityStore) where TEntity : IEntityBase
        {
            return GetAll<TEntity>(entityStore);
        }

        public static T TryGetEntity<T>(this IEntityStore entityStore, Guid id) where T : EntityBase
        {
            ValidationHelper.IsNotNull(entityStore, nameof(entityStore));
            ValidationHelper.IsValidId(id, nameof(id));
            // A missing id gives null, but an entity of another type makes the (T) cast throw
            // InvalidCastException rather than return null.
            return (T)entityStore.GetEntity(id, throwExceptionIfNotFound: false);
        }

        public static EntityBase TryGetEntity(this IEntityStore entityStore, Guid id)
        {
            ValidationHelper.IsNotNull(entityStore, nameof(entityStore));
            ValidationHelper.IsValidId(id, nameof(id));
            return entityStore.GetEntity(id, throwExceptionIfNotFound: false);
        }
    }
}
