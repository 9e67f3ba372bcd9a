/*
 * Matches entity references to the entities they point at, using two indexes: one keyed by entity
 * Guid and an obsolete one keyed by unique-constraint values. RegisterEntity adds an entity and
 * its embedded entities to both indexes and binds any references that were waiting for them.
 * Resolve and ResolveTo look up a target and either bind the reference at once or park it under
 * the wanted key, so entities and references can arrive in any order. GetMissingReferences reports
 * what is still parked, grouped by the entity that holds it, and every public method takes the
 * same lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Defines an algorithm based on a given <see cref="IObjectVisitorContext"/> to resolve <see cref="IEntityReference"/> instances 
    /// for the <see cref="EntityBase"/> instances managed.
    /// </summary>
    internal sealed class EntityReferenceResolver
    {
        #region EntityReferenceResolverByKey (private class)

        /// <summary>
        /// Records which entity holds an unbound reference and the key it is waiting for, so the
        /// entity can be named when the miss is reported.
        /// </summary>
        private sealed class MissingReference<TKey>
        {
            private readonly EntityBase entity;
            private readonly IEntityReference reference;
            private readonly TKey key;

            public MissingReference(EntityBase entity, IEntityReference reference, TKey key)
            {
                ValidationHelper.IsNotNull(entity, nameof(entity));
                ValidationHelper.IsNotNull(reference, nameof(reference));

                this.entity = entity;
                this.reference = reference;
                this.key = key;
            }

            public EntityBase Entity
            {
                get { return entity; }
            }
            public IEntityReference Reference
            {
                get { return reference; }
            }

            public TKey Key
            {
                get { return key; }
            }
        }

        /// <summary>
        /// Keeps registered entities by key and, for keys not yet registered, the references
        /// waiting on them; once RegisterEntity has run for a key, that key is in only the entities
        /// map.
        /// </summary>
        private sealed class EntityReferenceResolverByKey<TKey>
        {
            private readonly IDictionary<TKey, IList<MissingReference<TKey>>> unresolvedReferences;
            private readonly IDictionary<TKey, EntityBase> entities;

            public EntityReferenceResolverByKey()
            {
                unresolvedReferences = new Dictionary<TKey, IList<MissingReference<TKey>>>();
                entities = new Dictionary<TKey ,EntityBase>();
            }

            public void RegisterEntity(EntityBase entity, TKey key)
            {
                ValidationHelper.IsNotNull(entity, nameof(entity));

                // Dictionary.Add throws ArgumentException when the key is already registered, so
                // two entities with the same Id, or with equal unique-constraint values, cannot
                // both be added.
                entities.Add(key, entity);

                IList<MissingReference<TKey>> missingReferences;
                if (unresolvedReferences.TryGetValue(key, out missingReferences))
                {
                    // The waiting list is dropped before binding, so a reference that fails the Id
                    // check below is not kept as missing either.
                    unresolvedReferences.Remove(key);
                    foreach (MissingReference<TKey> missingReference in missingReferences)
                    {
                        // For Guid keys a waiting reference is bound only when its Id still equals
                        // the entity's Id; for unique-constraint keys every waiting reference is
                        // bound.
                        if (typeof(TKey) != typeof(Guid) || (missingReference.Reference.Id == entity.Id))
                            missingReference.Reference.Instance = entity;
                    }
                }
            }

            public bool ResolveTo(EntityBase fromEntity, IEntityReference fromReference, TKey toKey)
            {
                ValidationHelper.IsNotNull(fromEntity, nameof(fromEntity));
                ValidationHelper.IsNotNull(fromReference, nameof(fromReference));

                EntityBase? toEntity;
                if (entities.TryGetValue(toKey, out toEntity))
                {
                    // A found Guid target is bound only when the reference has no Id or its Id
                    // equals the key. The method returns true either way, so a mismatched
                    // reference is neither bound nor parked.
                    if ((typeof(TKey) != typeof(Guid)) || (!fromReference.Id.HasValue || toKey.Equals(fromReference.Id.Value)))
                        fromReference.Instance = toEntity;

                    return true;
                }
                else
                {
                    IList<MissingReference<TKey>>? missingReferences;
                    // The first miss for a key creates its waiting list and later misses append to
                    // it, so several references can wait on one key.
                    if (!unresolvedReferences.TryGetValue(toKey, out missingReferences))
                    {
                        missingReferences = new List<MissingReference<TKey>>();
                        unresolvedReferences.Add(toKey, missingReferences);
                    }
                    missingReferences.Add(new MissingReference<TKey>(fromEntity, fromReference, toKey));
                    return false;
                }
            }

            public MissingReference<TKey>[] GetMissingReferences()
            {
                // Flattens all waiting lists into one array, in no defined key order.
                return unresolvedReferences.Values.SelectMany(mr => mr).ToArray();
            }
        }

        #endregion

        private readonly EntityReferenceResolverByKey<Guid> unresolvedReferencesById;
        [Obsolete("Use the validation EntityBase.OnValidateVersionContext() or IConfigurationVersionValidator features instead.")]
        private readonly EntityReferenceResolverByKey<UniqueConstraintValues> unresolvedReferencesByUniqueConstraint;
        private readonly object synchronizedLock;
        private readonly IObjectVisitorContext context;

        public EntityReferenceResolver(IObjectVisitorContext context)
        {
            ValidationHelper.IsNotNull(context, nameof(context));

            this.context = context;
            // One lock object guards both indexes for every public method.
            synchronizedLock = new object();
            unresolvedReferencesById = new EntityReferenceResolverByKey<Guid>();
            unresolvedReferencesByUniqueConstraint = new EntityReferenceResolverByKey<UniqueConstraintValues>();
        }

        public void RegisterEntity(EntityBase entity)
        {
            ValidationHelper.IsNotNull(entity, nameof(entity));

            lock (synchronizedLock)
            {
                RegisterEntityInternal(entity);
                // Embedded entities are registered too, walking each embedded property and its
                // Children, so a reference to an entity nested inside another resolves like one to
                // a top-level entity. Properties with no instance are skipped.
                foreach (EmbeddedEntityProperty embeddedEntityProperty in ObjectHelper.GetEmbeddedEntities(entity, context).RecursiveSelect(e => e.Children))
                {
                    if (embeddedEntityProperty.Instance != null)
                        RegisterEntityInternal((EntityBase)embeddedEntityProperty.Instance);
                } 
            }
        }

        public void Resolve(EntityBase entity)
        {
            ValidationHelper.IsNotNull(entity, nameof(entity));

            // References are collected before the lock is taken; only the index work runs under
            // it.
            EntityReferenceProperty[] entityReferences = ObjectHelper.GetEntityReferences(entity, context);
            lock (synchronizedLock)
            {
                foreach (EntityReferenceProperty entityReference in entityReferences)
                {
                    // Only references that carry an Id and are not yet bound are looked up; the
                    // others are left unchanged.
                    if (entityReference.Reference.Id.HasValue && entityReference.Reference.Instance == null)
                        ResolveTo(entity, entityReference.Reference, entityReference.Reference.Id.Value);
                }
            }
        }

        public void ResolveTo(EntityBase fromEntity, IEntityReference fromReference, Guid toReferenceId)
        {
            ValidationHelper.IsNotNull(fromEntity, nameof(fromEntity));
            ValidationHelper.IsNotNull(fromReference, nameof(fromReference));
            ValidationHelper.IsValidId(toReferenceId, nameof(toReferenceId));

            lock (synchronizedLock)
            {
                // When the target is not registered yet, the wanted Id is written onto the
                // reference so it still names its target while it waits.
                if (!unresolvedReferencesById.ResolveTo(fromEntity, fromReference, toReferenceId))
                    fromReference.Id = toReferenceId;
            }
        }

        [Obsolete("Use the validation EntityBase.OnValidateVersionContext() or IConfigurationVersionValidator features instead.")]
        public void ResolveTo(EntityBase fromEntity, IEntityReference fromReference, UniqueConstraint toUniqueConstraint, PropertyValue[] values)
        {
            ValidationHelper.IsNotNull(fromEntity, nameof(fromEntity));
            ValidationHelper.IsNotNull(fromReference, nameof(fromReference));
            ValidationHelper.IsNotNull(toUniqueConstraint, nameof(toUniqueConstraint));
            ValidationHelper.AllItemsAreNotNull(values, nameof(values));

            // The values must match the constraint's properties one to one and in the same order,
            // because together they form the lookup key.
            ContractReboot.Requires<ArgumentException>(toUniqueConstraint.Properties.Count == values.Length);
            ContractReboot.Requires<ArgumentException>(ContractReboot.ForAll(0, toUniqueConstraint.Properties.Count, i => toUniqueConstraint.Properties[i] == values[i].Property));

            UniqueConstraintValues toValues = new UniqueConstraintValues(toUniqueConstraint, values);
            lock (synchronizedLock)
            {
                // The found flag is ignored here: a miss stays parked and the reference's Id is
                // not touched.
                unresolvedReferencesByUniqueConstraint.ResolveTo(fromEntity, fromReference, toValues);
            }
        }

        public EntityReferencesMissing[] GetMissingReferences()
        {
            lock (synchronizedLock)
            {
                MissingReference<Guid>[] missingReferences = unresolvedReferencesById.GetMissingReferences();
                MissingReference<UniqueConstraintValues>[] missingUniqueKeys = unresolvedReferencesByUniqueConstraint.GetMissingReferences();

                // Union drops repeats, so each entity that holds at least one parked reference
                // appears once.
                IEnumerable<EntityBase> entities = missingReferences.Select(missingReference => missingReference.Entity)
                                                    .Union(missingUniqueKeys.Select(missingReference => missingReference.Entity));


                // Each entity gets its Guid misses followed by its unique-key misses. The entity
                // came from one of those lists, so its list is never empty, which
                // EntityReferencesMissing requires.
                var res = entities.Select(entity => new EntityReferencesMissing(entity,
                        missingReferences
                        .Where(rm => rm.Entity == entity)
                        .Select(o => (EntityReferenceMissing)new EntityReferenceMissingKeyId(o.Reference, o.Key))
                        .Concat(missingUniqueKeys
                        .Where(rm => rm.Entity == entity)
                        .Select(o => (EntityReferenceMissing)new EntityReferenceMissingUniqueKey(o.Reference, o.Key.Constraint, o.Key.Values)))
                        .ToList()

                        ));
                // ToArray runs the deferred query while the lock is still held, so the result
                // reflects one consistent state of the indexes.
                return res.ToArray();
            }
        }

        private void RegisterEntityInternal(EntityBase entity)
        {
            // An entity is indexed under its Id and under each set of unique-constraint values it
            // has, so it can be found by either kind of key.
            unresolvedReferencesById.RegisterEntity(entity, entity.Id);
            foreach (UniqueConstraintValues uniqueConstraintValues in UniqueConstraintHelper.GetUniqueConstraintsValues(entity))
                unresolvedReferencesByUniqueConstraint.RegisterEntity(entity, uniqueConstraintValues);
        }
    }
}
