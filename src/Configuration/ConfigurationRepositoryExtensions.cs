/*
 * Extension methods for IConfigurationRepository that check arguments, build ObjectCriteria and
 * supply default options before calling the repository's own Get, Add, Update, Delete,
 * ApplyCurrentValues and SaveChanges. The main path is GetChanges followed by ApplyChanges.
 * GetChanges loads the stored entities of every type involved and first rewrites incoming ids, and
 * id-only references to them, to the ids of stored entities with the same key. It then sorts each
 * incoming entity into insert, update, unchanged or duplicate, and marks stored entities with no
 * incoming match as deletes. ApplyChanges replays such a change set and saves once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace FendaVia.Em2s.Configuration
{
    public static class ConfigurationRepositoryExtensions
    {
        /// <summary>
        /// Looks the object up by id and throws ObjectNotFoundException when none exists, so a
        /// missing id never reaches repository.Delete; the deleted entity is returned to the
        /// caller.
        /// </summary>
        public static EntityBase Delete(this IConfigurationRepository repository, Guid id)
        {
            ValidationHelper.IsNotNull(repository, nameof(repository));
            ValidationHelper.IsValidId(id, nameof(id));

            var criteria = new ObjectCriteria();
            criteria.ObjectIds.Add(id);
            // SingleOrDefault throws if the repository returns more than one object for the id,
            // and the cast requires the result to be an EntityBase.
            var entity = (EntityBase)repository.Get(criteria).SingleOrDefault();
            if (entity == null)
                throw new Data.ObjectNotFoundException(StringHelper.FormatCurrentCulture(ConfigurationResources.ObjectForDeletionNotFound, id));
            repository.Delete(entity);
            return entity;
        }

        /// <summary>
        /// Adds the entities one at a time in enumeration order; no SaveChanges call is made here.
        /// </summary>
        public static void Add(this IConfigurationRepository repository, IEnumerable<EntityBase> entities)
        {
            ValidationHelper.IsNotNull(repository, nameof(repository));
            ValidationHelper.AllItemsAreNotNull(entities, nameof(entities));

            foreach (var entity in entities)
                repository.Add(entity);
        }

        /// <summary>
        /// The cast throws InvalidCastException if the repository returns an object that is not a
        /// TEntity; ToArray materializes the result before it is returned.
        /// </summary>
        public static IReadOnlyList<TEntity> FindAll<TEntity>(this IConfigurationRepository repository) where TEntity : EntityBase
        {
            ValidationHelper.IsNotNull(repository, nameof(repository));

            ObjectCriteria criteria = new ObjectCriteria();
            criteria.Types.Add(typeof(TEntity));
            return repository.Get(criteria).Cast<TEntity>().ToArray();
        }

        public static EntityBase Get(this IConfigurationRepository repository, Guid id)
        {
            ValidationHelper.IsNotNull(repository, "repository");
            ValidationHelper.IsValidId(id, "id");

            // Get<TEntity> repeats the same argument checks.
            return Get<EntityBase>(repository, id);
        }

        /// <summary>
        /// When no object has the id, SingleOrDefault yields null and the cast passes it through; a
        /// found object of another type makes the cast throw.
        /// </summary>
        public static TEntity Get<TEntity>(this IConfigurationRepository repository, Guid id) where TEntity : IEntityBase
        {
            ValidationHelper.IsNotNull(repository, nameof(repository));
            ValidationHelper.IsValidId(id, nameof(id));

            var criteria = new ObjectCriteria();
            criteria.ObjectIds.Add(id);
            return (TEntity)repository.Get(criteria).SingleOrDefault();
        }

        /// <summary>
        /// Updates the entities one at a time in enumeration order; no SaveChanges call is made
        /// here.
        /// </summary>
        public static void Update(this IConfigurationRepository repository, IEnumerable<EntityBase> entities)
        {
            ValidationHelper.IsNotNull(repository, nameof(repository));
            ValidationHelper.AllItemsAreNotNull(entities, nameof(entities));

            foreach (var entity in entities)
                repository.Update(entity);
        }

        /// <summary>
        /// Deletes the entities one at a time in enumeration order; no SaveChanges call is made
        /// here.
        /// </summary>
        public static void Delete(this IConfigurationRepository repository, IEnumerable<EntityBase> entities)
        {
            ValidationHelper.IsNotNull(repository, nameof(repository));
            ValidationHelper.AllItemsAreNotNull(entities, nameof(entities));

            foreach (var entity in entities)
                repository.Delete(entity);
        }

        public static void SaveChanges(this IConfigurationRepository repository)
        {
            ValidationHelper.IsNotNull(repository, nameof(repository));

            // The default options carry Progress.None, no event handlers and no context.
            repository.SaveChanges(new ConfigurationRepositorySaveChangesOptions());
        }

        public static EntityChangeSet GetChanges(this IConfigurationRepository repository,
            IReadOnlyCollection<EntityBase> entities)
        {
            ValidationHelper.IsNotNull(repository, nameof(repository));
            ValidationHelper.AllItemsAreNotNull(entities, nameof(entities));

            // Default comparison options are used, so the default key comparer applies unless the
            // options constructor sets one.
            return repository.GetChanges(entities, new ConfigurationComparisonOptions());
        }

        public static EntityChangeSet GetChanges(this IConfigurationRepository repository,
            IReadOnlyCollection<EntityBase> entities, ConfigurationComparisonOptions options)
        {
            ValidationHelper.IsNotNull(repository, nameof(repository));
            ValidationHelper.AllItemsAreNotNull(entities, nameof(entities));
            ValidationHelper.IsNotNull(options, nameof(options));

            List<EntityBase> entitiesToInsert = new List<EntityBase>();
            List<EntityBase> entitiesToDelete = new List<EntityBase>();
            List<EntityChange> entitiesToUpdate = new List<EntityChange>();
            List<EntityBase> unchangedEntities = new List<EntityBase>();

            // Entities are matched by key, not by Id, so an incoming entity with a fresh id still
            // matches its stored counterpart.
            IEqualityComparer<EntityBase> entityKeyComparer;
            if (options.EntityKeyComparer == null)
                entityKeyComparer = DefaultEntityKeyComparer.Instance;
            else
                entityKeyComparer = options.EntityKeyComparer;

            // Groups are keyed by exact runtime type, and each group is compared only with stored
            // entities of that same type.
            var groupedNewEntities = entities.GroupBy(t => t.GetType()).ToList();
            // Types listed in EntityTypes with no incoming entity get an empty group, so their
            // stored entities still load and all become deletes; e.g. EntityTypes {A, B} with only
            // A entities supplied deletes every stored B.
            foreach (var entityType in options.EntityTypes.Where(t => !groupedNewEntities.Any(group => group.Key == t)))
                groupedNewEntities.Add(new EmptyEntityGroup(entityType));

            var criteria = new ObjectCriteria();
            foreach (var newEntitiesGroup in groupedNewEntities)
                criteria.Types.Add(newEntitiesGroup.Key);
            // OfType drops any returned object that is not an EntityBase.
            var existingEntities = repository.Get(criteria).OfType<EntityBase>().ToArray();

            // Runs before comparison so that matched incoming entities, their embedded entities
            // and id-only references already carry the stored ids when compared and when placed in
            // the change set.
            ChangeEntityId(entities, existingEntities, entityKeyComparer);

            var compareOptions = new ObjectComparerOptions();
            var comparer = new ObjectComparer(compareOptions);

            var duplications = new List<DuplicatedEntities>();

            options.Progress.Report(0, ConfigurationUIResources.ComparingEntities);

            var progress = new ProgressAggregator(options.Progress);
            // With no incoming entities the array stays empty; it is never indexed then, because
            // every group is an empty placeholder.
            IProgress[] entityProgresses = new IProgress[] { };
            var entityCount = entities.Count;
            if (entityCount > 0)
                entityProgresses = progress.CreateSubProgress(entityCount).ToArray();
            // counter runs across all groups; the groups partition the entities, so it ends at
            // entityCount and stays within entityProgresses.
            int counter = 0;
            foreach (var newEntitiesGroup in groupedNewEntities)
            {
                // Deferred query, re-evaluated both in the match below and in the delete loop.
                var existingEntitiesOfType = existingEntities.Where(e => e.GetType() == newEntitiesGroup.Key);

                foreach (var newEntity in newEntitiesGroup)
                {
                    var entityProgress = entityProgresses[counter];
                    entityProgress.Report(0, newEntity.Name);

                    var matchingEntitiesOfType = existingEntitiesOfType.Where(ex => entityKeyComparer.Equals(ex, newEntity)).ToArray();

                    // Several stored entities share this key: the case is recorded as a
                    // duplication and the entity is neither inserted nor updated, while those
                    // stored entities escape deletion because the incoming entity matches them.
                    if (matchingEntitiesOfType.Length > 1)
                    {
                        duplications.Add(new DuplicatedEntities(matchingEntitiesOfType));
                    }
                    else
                    {
                        var existingEntity = matchingEntitiesOfType.SingleOrDefault();

                        if (existingEntity == null)
                        {
                            entitiesToInsert.Add(newEntity);
                        }
                        else
                        {
                            var compareResult = comparer.Compare(existingEntity, newEntity, ConfigurationPersistableObjectVisitorContext.Instance);
                            // An update carries the incoming entity plus one EntityPropertyChange
                            // per difference; an equal entity is recorded, as the stored instance,
                            // only when IncludeUnchangedEntities is set and otherwise appears
                            // nowhere.
                            if (!compareResult.AreEqual)
                                entitiesToUpdate.Add(new EntityChange(newEntity, compareResult.Differences.Select((diff) => new EntityPropertyChange(diff)).ToArray()));
                            else if (options.IncludeUnchangedEntities)
                                unchangedEntities.Add(existingEntity);
                        }
                    }

                    entityProgresses[counter].Report(1);
                    counter++;
                }

                // A stored entity whose key matches no incoming entity of its type is deleted.
                foreach (var oldEntity in existingEntitiesOfType)
                {
                    if (!newEntitiesGroup.Any(nw => entityKeyComparer.Equals(nw, oldEntity)))
                        entitiesToDelete.Add(oldEntity);
                }
            }
            return new EntityChangeSet(entitiesToInsert, entitiesToUpdate, entitiesToDelete, unchangedEntities, duplications);
        }

        public static void ApplyChanges(this IConfigurationRepository repository, EntityChangeSet changeSet)
        {
            ValidationHelper.IsNotNull(repository, nameof(repository));
            ValidationHelper.IsNotNull(changeSet, nameof(changeSet));

            repository.ApplyChanges(changeSet, new ConfigurationVersionApplyChangesOptions());
        }

        /// <summary>
        /// Applies inserts, then deletes, then updates, and calls SaveChanges once only if any list
        /// was non-empty; unchanged entities and duplications are ignored. Progress is
        /// counter/count before each step, e.g. 2 inserts, 1 delete and 1 update give 0, 0.25, 0.5,
        /// 0.75, then 1 at the end. With an empty change set no loop runs, so the zero count is
        /// never divided.
        /// </summary>
        public static void ApplyChanges(this IConfigurationRepository repository, EntityChangeSet changeSet, ConfigurationVersionApplyChangesOptions options)
        {
            ValidationHelper.IsNotNull(repository, nameof(repository));
            ValidationHelper.IsNotNull(changeSet, nameof(changeSet));
            ValidationHelper.IsNotNull(options, nameof(options));

            options.Progress.Report(0, ConfigurationUIResources.ComparingEntities);

            bool anythingChanged = false;
            var count = (decimal)(changeSet.Inserts.Count + changeSet.Updates.Count + changeSet.Deletes.Count);
            var counter = 0;
            if (changeSet.Inserts.Count > 0)
            {
                foreach (var insert in changeSet.Inserts)
                {
                    options.Progress.Report((decimal)counter / count, insert.Name);
                    repository.Add(insert);
                    counter++;
                }
                anythingChanged = true;
            }
            if (changeSet.Deletes.Count > 0)
            {
                foreach (var delete in changeSet.Deletes)
                {
                    options.Progress.Report((decimal)counter / count, delete.Name);
                    repository.Delete(delete);
                    counter++;
                }
                anythingChanged = true;
            }
            if (changeSet.Updates.Count > 0)
            {
                foreach (var update in changeSet.Updates)
                {
                    options.Progress.Report((decimal)counter / count, update.Entity.Name);
                    // Updates pass the whole incoming entity to ApplyCurrentValues; the recorded
                    // property changes are not used.
                    repository.ApplyCurrentValues(update.Entity);
                    counter++;
                }
                anythingChanged = true;
            }
            if (anythingChanged)
            {
                // The save reports through a sub-progress of the same aggregator so that it fits
                // within the overall progress.
                var subProgress = new ProgressAggregator(options.Progress).CreateSubProgress();
                repository.SaveChanges(new ConfigurationRepositorySaveChangesOptions
                {
                    Progress = subProgress
                });
            }
            options.Progress.Report(1);
        }

        /// <summary>
        /// Loads every object of TEntity and throws InvalidOperationException, naming the type,
        /// when there is none or more than one.
        /// </summary>
        public static TEntity GetSingleton<TEntity>(this IConfigurationRepository repository) where TEntity : IEntityBase
        {
            ValidationHelper.IsNotNull(repository, nameof(repository));

            var criteria = new ObjectCriteria();
            criteria.Types.Add(typeof(TEntity));
            var result = repository.Get(criteria);
            if (result.Length == 0)
                throw new InvalidOperationException(StringHelper.FormatCurrentCulture(ConfigurationResources.SingletonDoesNotExist, typeof(TEntity).Name));
            if (result.Length > 1)
                throw new InvalidOperationException(StringHelper.FormatCurrentCulture(ConfigurationResources.MoreThanOneSingletonInstance, typeof(TEntity).Name));
            return (TEntity)result.Single();
        }

        /// <summary>
        /// Passes the ids straight into a Latest criteria with no argument checks and returns the
        /// repository's array unchanged.
        /// </summary>
        public static IEntityBase[] GetLatestVersion(this IConfigurationRepository repository, params Guid[] ids)
        {
            var criteria = new ObjectCriteria
            {
                Latest = true
            };
            criteria.ObjectIds.AddRange(ids);

            return repository.Get(criteria);
        }

        /// <summary>
        /// Rewrites ids so that incoming entities match stored ones: if incoming entity X has the
        /// same key as stored entity Y, X.Id becomes Y.Id, and every id-only reference to X.Id in
        /// any incoming entity is retargeted to Y.Id. Embedded entities are matched by their
        /// container's key plus member path. The incoming entities are changed in place.
        /// </summary>
        private static void ChangeEntityId(IReadOnlyCollection<EntityBase> entities, IReadOnlyCollection<EntityBase> existingEntities, IEqualityComparer<EntityBase> entityKeyComparer)
        {
            // Referenced id to all references holding that id, collected across every incoming
            // entity; references with a null Id are skipped.
            IDictionary<Guid, IList<IEntityReference>> references = new Dictionary<Guid, IList<IEntityReference>>();
            // Id to the incoming or embedded entity that may be renumbered; Add throws
            // ArgumentException if two of them share an id.
            IDictionary<Guid, EntityBase> entitiesToChange = new Dictionary<Guid, EntityBase>();
            var entitiesToCompare = new List<EntityToCompare>();

            foreach (var entity in entities)
            {
                var refs = entity.GetEntityReferences(visitorContext: ConfigurationPersistableObjectVisitorContext.Instance);
                foreach (var entityReference in refs)
                {
                    IList<IEntityReference> refsById;
                    if (entityReference.Reference.Id != null)
                    {
                        if (!references.TryGetValue(entityReference.Reference.Id.Value, out refsById))
                        {
                            refsById = new List<IEntityReference>();
                            references.Add(entityReference.Reference.Id.Value, refsById);
                        }
                        refsById.Add(entityReference.Reference);
                    }
                }

                // Embedded entity properties and, through RecursiveSelect over Children, their
                // nested ones; properties with a null instance are dropped.
                var embeddedEntities = entity.GetEmbeddedEntities(visitorContext: ConfigurationPersistableObjectVisitorContext.Instance)
                    .RecursiveSelect(e => e.Children)
                    .Where(e => e.Instance != null);
                foreach (var embeddedEntityProperty in embeddedEntities)
                {
                    // An embedded entity is identified by its container and its path within that
                    // container, because it has no key match of its own.
                    entitiesToCompare.Add(new EntityToCompare((EntityBase)embeddedEntityProperty.Container,
                        (EntityBase)embeddedEntityProperty.Instance, embeddedEntityProperty.Path));
                    entitiesToChange.Add(((EntityBase)embeddedEntityProperty.Instance).Id, (EntityBase)embeddedEntityProperty.Instance);
                }

                // A top-level entity is its own container and has no path.
                entitiesToCompare.Add(new EntityToCompare(entity));
                entitiesToChange.Add(entity.Id, entity);
            }

            // The same descriptors are built for the stored entities, so both sides compare on
            // equal terms.
            var oldEntitiesToCompare = new List<EntityToCompare>();
            foreach (var existingEntity in existingEntities)
            {
                oldEntitiesToCompare.Add(new EntityToCompare(existingEntity));
                var embeddedEntities = existingEntity.GetEmbeddedEntities(visitorContext: ConfigurationPersistableObjectVisitorContext.Instance).RecursiveSelect(e => e.Children).Where(e => e.Instance != null);
                foreach (var embeddedEntityProperty in embeddedEntities)
                {
                    oldEntitiesToCompare.Add(new EntityToCompare((EntityBase)embeddedEntityProperty.Container,
                        (EntityBase)embeddedEntityProperty.Instance, embeddedEntityProperty.Path));
                }
            }

            var ids = new Dictionary<Guid, Guid>();
            var comparer = new EntityToCompareEqualityComparer(entityKeyComparer);
            foreach (var entity in entitiesToCompare)
            {
                // Only descriptors whose instance has the same runtime type can match.
                var sameEntity = oldEntitiesToCompare
                    .Where(e => e.Instance.GetType() == entity.Instance.GetType())
                    .Where(e => comparer.Equals(e, entity)).ToArray();

                // Only a single match with a different id is mapped; no match or an ambiguous
                // match leaves the incoming id as it is.
                if (sameEntity.Length == 1 && entity.Instance.Id != sameEntity[0].Instance.Id)
                    ids.Add(entity.Instance.Id, sameEntity[0].Instance.Id);
            }

            foreach (var id in ids)
                entitiesToChange[id.Key].Id = id.Value;

            // Only references without a loaded instance are retargeted; references holding an
            // instance are left unchanged.
            foreach (var id in ids)
            {
                IList<IEntityReference> refsById;
                if (references.TryGetValue(id.Key, out refsById))
                {
                    foreach (var reference in refsById)
                    {
                        if (reference.Instance == null)
                            reference.Id = id.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Describes an entity for matching: the entity that holds it, the entity itself and its
        /// member path, where a null path marks a top-level entity.
        /// </summary>
        private sealed class EntityToCompare
        {
            private readonly EntityBase container;
            private readonly EntityBase instance;
            private readonly MemberPath path;

            public EntityToCompare(EntityBase instance) : this(instance, instance, null)
            {
                ValidationHelper.IsNotNull(instance, nameof(instance));
            }

            public EntityToCompare(EntityBase container, EntityBase instance, MemberPath path)
            {
                ValidationHelper.IsNotNull(container, nameof(container));
                ValidationHelper.IsNotNull(instance, nameof(instance));

                this.container = container;
                this.instance = instance;
                this.path = path;
            }

            public EntityBase Container { get { return container; } }

            public EntityBase Instance { get { return instance; } }

            public MemberPath Path { get { return path; } }
        }

        /// <summary>
        /// Treats two descriptors as equal when their containers have the same key and their paths
        /// are both null or equivalent; the instance itself is not compared. The hash combines the
        /// container key hash with the path's string hash by XOR.
        /// </summary>
        private sealed class EntityToCompareEqualityComparer : IEqualityComparer<EntityToCompare>
        {
            private readonly IEqualityComparer<EntityBase> entityKeyComparer;

            public EntityToCompareEqualityComparer(IEqualityComparer<EntityBase> entityKeyComparer)
            {
                ValidationHelper.IsNotNull(entityKeyComparer, nameof(entityKeyComparer));

                this.entityKeyComparer = entityKeyComparer;
            }

            public bool Equals(EntityToCompare x, EntityToCompare y)
            {
                if (!entityKeyComparer.Equals(x.Container, y.Container))
                    return false;

                if (x.Path == null && y.Path == null)
                    return true;
                else if (x.Path == null && y.Path != null)
                    return false;
                else if (x.Path != null && y.Path == null)
                    return false;

                if (!x.Path.IsEquivalentTo(y.Path))
                    return false;

                return true;
            }

            public int GetHashCode(EntityToCompare obj)
            {
                var hash = entityKeyComparer.GetHashCode(obj.Container);
                if (obj.Path != null)
                    hash = hash ^ obj.Path.ToString().GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// An IGrouping with a type key and no items, so that a type with no incoming entities can
        /// sit in the list produced by GroupBy.
        /// </summary>
        private sealed class EmptyEntityGroup : IGrouping<Type, EntityBase>
        {
            private static readonly IReadOnlyList<EntityBase> NoEntity = new EntityBase[] { };
            private readonly Type type;

            public EmptyEntityGroup(Type type)
            {
                ValidationHelper.IsNotNull(type, nameof(type));

                this.type = type;
            }

            public Type Key { get { return type; } }

            public IEnumerator<EntityBase> GetEnumerator() { return NoEntity.GetEnumerator(); }

            [ExcludeFromCodeCoverage]
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }

        /// <summary>
        /// Compares entities by GetKey(), so both arguments must be non-null; the hash uses the
        /// same key, which keeps it consistent with Equals.
        /// </summary>
        private sealed class DefaultEntityKeyComparer : IEqualityComparer<EntityBase>
        {
            private static readonly DefaultEntityKeyComparer instance = new DefaultEntityKeyComparer();

            public static DefaultEntityKeyComparer Instance { get { return instance; } }

            public bool Equals(EntityBase x, EntityBase y)
            {
                return x.GetKey().Equals(y.GetKey());
            }

            public int GetHashCode(EntityBase obj)
            {
                return obj.GetKey().GetHashCode();
            }
        }
    }
}
