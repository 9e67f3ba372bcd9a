using FendaVia.Em2s.TimeSeries;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.Execution
{
    /// <summary>Provides extensions methods to <see cref="EntityBase"/> for getting attached entities from an <see cref="IEntityStore"/>.</summary>
    public static class EntityStoreAttachedEntitiesExtensions
    {
        /// <summary>Gets the entities attached to the specified entity in an entity store.</summary>
        /// <typeparam name="TAttachedEntity">The type of the entities to retrieve.</typeparam>
        /// <param name="entity">The <see cref="EntityBase"/> to check.</param>
        /// <param name="entityStore">An <see cref="IEntityStore"/> containing <see cref="EntityBase"/>s to check.</param>
        /// <returns>An <see cref="IEnumerable{TAttachedEntity}"/> collection specifying the entities attached to the entity.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="entity"/> or <paramref name="entityStore"/> is <see langword="null"/>.</exception>
        public static IEnumerable<TAttachedEntity> GetAttachedEntities<TAttachedEntity>(this EntityBase entity, IEntityStore entityStore)
            where TAttachedEntity : EntityBase
        {
            // entityStore is dereferenced before any validation, so a null store fails here rather
            // than through the null check in the overload this delegates to.
            return GetAttachedEntities<TAttachedEntity>(entity, entityStore.Entities);
        }

        /// <summary>Gets the entities attached to the specified entity in a container of entities.</summary>
        /// <typeparam name="TAttachedEntity">The type of the entities to retrieve.</typeparam>
        /// <param name="entity">The <see cref="EntityBase"/> to check.</param>
        /// <param name="entities">An <see cref="IEnumerable{EntityBase}"/> collection of <see cref="EntityBase"/>s to check.</param>
        /// <returns>An <see cref="IEnumerable{TAttachedEntity}"/> collection specifying the entities attached to the entity.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="entity"/> or <paramref name="entities"/> is <see langword="null"/>.</exception>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "False positive.")]
        public static IEnumerable<TAttachedEntity> GetAttachedEntities<TAttachedEntity>(this EntityBase entity, IEnumerable<EntityBase> entities)
            where TAttachedEntity : EntityBase
        {
            ValidationHelper.IsNotNull(entity, nameof(entity));
            ValidationHelper.IsNotNull(entities, nameof(entities));

            // The query is deferred. Entities are filtered each time the result is enumerated, so
            // later changes to the container show up in later enumerations.
            return entities
                .OfType<AttachedEntityMapping<TAttachedEntity>>()
                .Where(a => a.OwnerEntity == entity)
                .Select(a => a.Entity);
        }

        /// <summary>Gets the entities attached to the specified entity in an entity store.</summary>
        /// <param name="entity">The <see cref="EntityBase"/> to check.</param>
        /// <param name="entityStore">An <see cref="IEntityStore"/> containing <see cref="EntityBase"/>s to check.</param>
        /// <returns>An <see cref="IEnumerable{EntityBase}"/> collection specifying the entities attached to the entity.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="entity"/> or <paramref name="entityStore"/> is <see langword="null"/>.</exception>
        public static IEnumerable<EntityBase> GetAttachedEntities(this EntityBase entity, IEntityStore entityStore)
        {
            ValidationHelper.IsNotNull(entity, nameof(entity));
            ValidationHelper.IsNotNull(entityStore, nameof(entityStore));

            // Only mappings that also implement IAttachedEntityMappingInternal contribute an
            // entity. Any other AttachedEntityMapping owned by the entity is silently dropped.
            return entityStore.Entities.OfType<AttachedEntityMapping>()
                .Where(a => a.OwnerEntity == entity)
                .OfType<IAttachedEntityMappingInternal>()
                .Select(a => a.AttachedEntity);
        }

        /// <summary>Gets the entity associated with <paramref name="entity"/> in <paramref name="entities"/> identified by <paramref name="tag"/>.</summary>
        /// <typeparam name="TAttachedEntity">The type of the entity to retrieve.</typeparam>
        /// <param name="entity">The <see cref="EntityBase"/> to check.</param>
        /// <param name="entities">The container of <see cref="EntityBase"/>s to check.</param>
        /// <param name="tag">An <see cref="AttachedEntityTag"/> identifying the associated entity to check</param>
        /// <returns>The <typeparamref name="TAttachedEntity"/> entity specified by <paramref name="entity"/> and <paramref name="tag"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="entity"/> or <paramref name="entities"/> is <see langword="null"/>.</exception>
        public static TAttachedEntity? GetAttachedEntity<TAttachedEntity>(this EntityBase entity, IEnumerable<EntityBase> entities, AttachedEntityTag tag)
            where TAttachedEntity : EntityBase
        {
            ValidationHelper.IsNotNull(entity, nameof(entity));
            ValidationHelper.IsNotNull(entities, nameof(entities));
            ValidationHelper.IsNotNull(tag, nameof(tag));

            // Mappings with a blank tag are excluded before matching. SingleOrDefault throws
            // InvalidOperationException if two mappings of the owner share the same tag.
            var mapping = entity.GetAttachedEntitiesMappings<AttachedEntityMapping<TAttachedEntity>>(entities)
                .Where(a => !String.IsNullOrWhiteSpace(a.Tag))
                .SingleOrDefault(a => a.Tag == tag);
            // A missing mapping and a mapping whose Entity is null both produce null, so callers
            // cannot tell them apart.
            if (mapping == null)
                return null;

            return mapping.Entity;
        }

        /// <summary>Gets the entity associated with <paramref name="entity"/> in <paramref name="entityStore"/> identified by <paramref name="tag"/>.</summary>
        /// <typeparam name="TAttachedEntity">The type of the entity to retrieve.</typeparam>
        /// <param name="entity">The <see cref="EntityBase"/> to check.</param>
        /// <param name="entityStore">The <see cref="IEntityStore"/> containing <see cref="EntityBase"/>s to check.</param>
        /// <param name="tag">An <see cref="AttachedEntityTag"/> identifying the associated entity to check</param>
        /// <returns>The <typeparamref name="TAttachedEntity"/> entity specified by <paramref name="entity"/> and <paramref name="tag"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="entity"/> or <paramref name="entityStore"/> is <see langword="null"/>.</exception>
        public static TAttachedEntity? GetAttachedEntity<TAttachedEntity>(this EntityBase entity, IEntityStore entityStore, AttachedEntityTag tag)
            where TAttachedEntity : EntityBase
        {
            // entityStore is dereferenced before the delegated validation runs, so a null store
            // surfaces here first.
            return GetAttachedEntity<TAttachedEntity>(entity, entityStore.Entities, tag);
        }

        /// <summary>Gets the scalar time series attached to the specified entity in an entity store.</summary>
        /// <param name="entity">The <see cref="EntityBase"/> to check.</param>
        /// <param name="entityStore">The <see cref="IEntityStore"/> containing <see cref="EntityBase"/>s to check.</param>
        /// <returns>The <see cref="IEnumerable{ScalarTimeSeries}"/> of <see cref="ScalarTimeSeries"/>s attached to <paramref name="entity"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="entity"/> or <paramref name="entityStore"/> is <see langword="null"/>.</exception>
        public static IEnumerable<ScalarTimeSeries> GetAttachedScalarTimeSeries(this EntityBase entity, IEntityStore entityStore)
        {
            // A null entityStore fails on this dereference before any validation.
            return GetAttachedScalarTimeSeries(entity, entityStore.Entities);
        }

        /// <summary>Gets the scalar time series attached to the specified entity in an entity store.</summary>
        /// <param name="entity">The <see cref="EntityBase"/> to check.</param>
        /// <param name="entityStore">The <see cref="IEntityStore"/> containing <see cref="EntityBase"/>s to check.</param>
        /// <returns>The <see cref="IEnumerable{AttachedScalarTimeSeriesMapping}"/> of <see cref="AttachedScalarTimeSeriesMapping"/>s attached to <paramref name="entity"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="entity"/> or <paramref name="entityStore"/> is <see langword="null"/>.</exception>
        public static IEnumerable<AttachedScalarTimeSeriesMapping> GetAttachedScalarTimeSeriesMappings(this EntityBase entity, IEntityStore entityStore)
        {
            // The mappings are fetched before the null checks. A null entityStore throws on the
            // dereference inside the helper rather than through the validation below.
            var mappings = entity.GetAttachedEntitiesMappings<AttachedScalarTimeSeriesMapping>(entityStore);
            // These checks run after the deferred query is built. A null entity only fails later,
            // when the returned sequence is enumerated and the Id comparison runs.
            ValidationHelper.IsNotNull(entity, nameof(entity));
            ValidationHelper.IsNotNull(entityStore, nameof(entityStore));

            return mappings;
        }

        /// <summary>Gets the scalar time series attached to the specified entity in a container of entities.</summary>
        /// <param name="entity">The <see cref="EntityBase"/> to check.</param>
        /// <param name="entities">An <see cref="IEnumerable{EntityBase}"/> collection of <see cref="EntityBase"/>s to check.</param>
        /// <returns>The <see cref="IEnumerable{ScalarTimeSeries}"/> of <see cref="ScalarTimeSeries"/>s attached to <paramref name="entity"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="entity"/> or <paramref name="entities"/> is <see langword="null"/>.</exception>
        public static IEnumerable<ScalarTimeSeries> GetAttachedScalarTimeSeries(this EntityBase entity, IEnumerable<EntityBase> entities)
        {
            // Deferred projection. The mapping lookup runs only when the result is enumerated.
            return entity.GetAttachedScalarTimeSeriesMappings(entities).Select(a => a.TimeSeries);
        }

        /// <summary>Gets the scalar time series attached to the specified entity in a container of entities.</summary>
        /// <param name="entity">The <see cref="EntityBase"/> to check.</param>
        /// <param name="entities">An <see cref="IEnumerable{EntityBase}"/> collection of <see cref="EntityBase"/>s to check.</param>
        /// <returns>The <see cref="IEnumerable{AttachedScalarTimeSeriesMapping}"/> of <see cref="AttachedScalarTimeSeriesMapping"/>s attached to <paramref name="entity"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="entity"/> or <paramref name="entities"/> is <see langword="null"/>.</exception>
        public static IEnumerable<AttachedScalarTimeSeriesMapping> GetAttachedScalarTimeSeriesMappings(this EntityBase entity, IEnumerable<EntityBase> entities)
        {
            // The query is built before validation. Because it is deferred, a null entity throws
            // only when the result is enumerated, not here.
            var mappings = entity.GetAttachedEntitiesMappings<AttachedScalarTimeSeriesMapping>(entities);
            ValidationHelper.IsNotNull(entity, nameof(entity));
            ValidationHelper.IsNotNull(entities, nameof(entities));

            return mappings;
        }

        /// <summary>Gets the scalar time series in <paramref name="entities"/> associated to the provided entity identified by a tag.</summary>
        /// <param name="entity">The <see cref="EntityBase"/> to check.</param>
        /// <param name="entities">The container of <see cref="EntityBase"/>s to check.</param>
        /// <param name="tag">An <see cref="AttachedEntityTag"/> identifying the associated scalar time series to search.</param>
        /// <returns>The <see cref="ScalarTimeSeries"/> associated to the provided entity identified by a <paramref name="tag"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="entity"/>, <paramref name="entities"/> or <paramref name="tag"/> is <see langword="null"/>.</exception>
        public static ScalarTimeSeries? GetAttachedScalarTimeSeries(this EntityBase entity, IEnumerable<EntityBase> entities,
            AttachedEntityTag tag)
        {
            // Only the tag is validated up front. entity and entities are checked neither here nor
            // in the helper.
            ValidationHelper.IsNotNull(tag, nameof(tag));

            // Blank tags never match. A duplicate tag for the same owner makes SingleOrDefault
            // throw.
            var mapping = entity.GetAttachedEntitiesMappings<AttachedScalarTimeSeriesMapping>(entities)
                .Where(a => !String.IsNullOrWhiteSpace(a.Tag))
                .SingleOrDefault(a => a.Tag == tag);

            return mapping?.TimeSeries;
        }

        /// <summary>Gets the scalar time series in <paramref name="entityStore"/> associated to the provided entity identified by a tag.</summary>
        /// <param name="entity">The <see cref="EntityBase"/> to check.</param>
        /// <param name="entityStore">The <see cref="IEntityStore"/> containing <see cref="EntityBase"/>s to check.</param>
        /// <param name="tag">An <see cref="AttachedEntityTag"/> identifying the associated scalar time series to search.</param>
        /// <returns>The <see cref="ScalarTimeSeries"/> associated to the provided entity identified by the <paramref name="tag"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="entity"/>, <paramref name="entityStore"/> or <paramref name="tag"/> is <see langword="null"/>.</exception>
        public static ScalarTimeSeries? GetAttachedScalarTimeSeries(this EntityBase entity, IEntityStore entityStore,
            AttachedEntityTag tag)
        {
            // entityStore is dereferenced before any validation.
            return GetAttachedScalarTimeSeries(entity, entityStore.Entities, tag);
        }

        /// <summary>Attempts to get the entity associated with <paramref name="entity"/> in <paramref name="entities"/> identified by <paramref name="tag"/>.</summary>
        /// <typeparam name="TAttachedEntity">The type of the entity to retrieve.</typeparam>
        /// <param name="entity">The <see cref="EntityBase"/> to check.</param>
        /// <param name="entities">An <see cref="IEnumerable{EntityBase}"/> collection of <see cref="EntityBase"/>s to check.</param>
        /// <param name="tag">An <see cref="AttachedEntityTag"/> identifying the associated entity to retrieve.</param>
        /// <param name="attachedEntity">When this method returns <see langword="true"/>, contains the <typeparamref name="TAttachedEntity"/> entity associated with <paramref name="entity"/>
        /// and identified by <paramref name="tag"/>; otherwise, <see langword="default"/>(<typeparamref name="TAttachedEntity"/>) 
        /// if <paramref name="entities"/> does not contain an element with <paramref name="entity"/> and <paramref name="tag"/>.</param>
        public static bool TryGetAttachedEntity<TAttachedEntity>(this EntityBase entity, IEnumerable<EntityBase> entities, 
            AttachedEntityTag tag, out TAttachedEntity? attachedEntity)
            where TAttachedEntity : EntityBase
        {
            // Returns false both when no mapping matches and when a mapping exists with a null
            // Entity.
            var result = entity.GetAttachedEntity<TAttachedEntity>(entities, tag);
            if (result != null)
            {
                attachedEntity = result;
                return true;
            }

            attachedEntity = default;
            return false;
        }

        /// <summary>Attempts to get the entity associated with <paramref name="entity"/> in <paramref name="entityStore"/> identified by <paramref name="tag"/>.</summary>
        /// <typeparam name="TAttachedEntity">The type of the entity to retrieve.</typeparam>
        /// <param name="entity">The <see cref="EntityBase"/> to check.</param>
        /// <param name="entityStore">An <see cref="IEntityStore"/> containing <see cref="EntityBase"/>s to check.</param>
        /// <param name="tag">An <see cref="AttachedEntityTag"/> identifying the associated entity to retrieve.</param>
        /// <param name="attachedEntity">When this method returns <see langword="true"/>, contains the <typeparamref name="TAttachedEntity"/> entity associated with <paramref name="entity"/>
        /// and identified by <paramref name="tag"/>; otherwise, <see langword="default"/>(<typeparamref name="TAttachedEntity"/>) 
        /// if <paramref name="entityStore"/> does not contain an element with <paramref name="entity"/> and <paramref name="tag"/>.</param>
        public static bool TryGetAttachedEntity<TAttachedEntity>(this EntityBase entity, IEntityStore entityStore, 
            AttachedEntityTag tag, out TAttachedEntity? attachedEntity)
            where TAttachedEntity : EntityBase
        {
            // entityStore is dereferenced here, so a null store throws instead of returning false.
            return TryGetAttachedEntity<TAttachedEntity>(entity, entityStore.Entities, tag, out attachedEntity);
        }

        /// <summary>Attempts to get the scalar time series in <paramref name="entities"/> associated with <paramref name="entity"/> and identified by <paramref name="tag"/>.</summary>
        /// <param name="entity">The <see cref="EntityBase"/> to check.</param>
        /// <param name="entities">An <see cref="IEnumerable{EntityBase}"/> collection of <see cref="EntityBase"/>s to check.</param>
        /// <param name="tag">An <see cref="AttachedEntityTag"/> identifying the associated scalar time series to retrieve.</param>
        /// <param name="scalarTimeSeries">When this method returns <see langword="true"/>, contains the <see cref="ScalarTimeSeries"/> associated with <paramref name="entity"/>
        /// and identified by <paramref name="tag"/>; otherwise, <see langword="null"/> 
        /// if <paramref name="entities"/> does not contain an element with <paramref name="entity"/> and <paramref name="tag"/>.</param>
        public static bool TryGetAttachedScalarTimeSeries(this EntityBase entity, IEnumerable<EntityBase> entities,
            AttachedEntityTag tag, out ScalarTimeSeries? scalarTimeSeries)
        {
            // Any exception from duplicate tags in the lookup propagates; it is not turned into
            // false.
            var result = entity.GetAttachedScalarTimeSeries(entities, tag);
            if (result != null)
            {
                scalarTimeSeries = result;
                return true;
            }

            scalarTimeSeries = null;
            return false;
        }

        /// <summary>Attempts to get the scalar time series in <paramref name="entityStore"/> associated with <paramref name="entity"/> and identified by <paramref name="tag"/>.</summary>
        /// <param name="entity">The <see cref="EntityBase"/> to check.</param>
        /// <param name="entityStore">An <see cref="IEntityStore"/> containing <see cref="EntityBase"/>s to check.</param>
        /// <param name="tag">An <see cref="AttachedEntityTag"/> identifying the associated entity to retrieve.</param>
        /// <param name="scalarTimeSeries">When this method returns <see langword="true"/>, contains the <see cref="ScalarTimeSeries"/> associated with <paramref name="entity"/>
        /// and identified by <paramref name="tag"/>; otherwise, <see langword="null"/> 
        /// if <paramref name="entityStore"/> does not contain an element with <paramref name="entity"/> and <paramref name="tag"/>.</param>
        public static bool TryGetAttachedScalarTimeSeries(this EntityBase entity, IEntityStore entityStore,
            AttachedEntityTag tag, out ScalarTimeSeries? scalarTimeSeries)
        {
            // entityStore is dereferenced here, so a null store throws instead of returning false.
            return TryGetAttachedScalarTimeSeries(entity, entityStore.Entities, tag, out scalarTimeSeries);
        }

        private static IEnumerable<TAttachedEntityMapping> GetAttachedEntitiesMappings<TAttachedEntityMapping>(this EntityBase entity,
            IEntityStore entities)
            where TAttachedEntityMapping : AttachedEntityMapping
        {
            // Matches owners by Id, with ?. so mappings without an owner are skipped rather than
            // throwing.
            return entities.Entities.OfType<TAttachedEntityMapping>()
                .Where(a => a.OwnerEntity?.Id == entity.Id);
        }

        private static IEnumerable<TAttachedEntityMapping> GetAttachedEntitiesMappings<TAttachedEntityMapping>(this EntityBase entity,
            IEnumerable<EntityBase> entities)
            where TAttachedEntityMapping : AttachedEntityMapping
        {
            // Same Id-based owner match as the store overload. Mappings with a null OwnerEntity
            // are skipped.
            return entities.OfType<TAttachedEntityMapping>()
                .Where(a => a.OwnerEntity?.Id == entity.Id);
        }
    }
}
