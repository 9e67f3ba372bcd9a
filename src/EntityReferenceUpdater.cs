/*
 * Rebinds the entity references inside a given set of entities to the entities of that same set.
 * It uses a Guid index of registered entities and a table of references still waiting for an Id.
 * UpdateEntityReferences first registers every entity and its embedded entities, then resolves
 * every reference that carries an Id, so a target anywhere in the set is found whatever the order.
 * Unlike EntityReferenceResolver it takes no lock and reports nothing: references whose target is
 * absent are only parked.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Defines an algorithm based on a given <see cref="IObjectVisitorContext"/> to set resolved <see cref="IEntityReference"/> instances 
    /// for the <see cref="EntityBase"/> instances managed.
    /// </summary>
    internal sealed class EntityReferenceUpdater
    {
        #region EntityReferenceResolverByKey (private class)

        /// <summary>
        /// This is the Guid-only counterpart of the resolver's index; its waiting entries keep just
        /// the reference, not the entity that holds it.
        /// </summary>
        private sealed class EntityReferenceResolverByKey
        {
            private readonly IDictionary<Guid, IList<IEntityReference>> unresolvedReferences;
            private readonly IDictionary<Guid, EntityBase> entities;

            public EntityReferenceResolverByKey()
            {
                unresolvedReferences = new Dictionary<Guid, IList<IEntityReference>>();
                entities = new Dictionary<Guid, EntityBase>();
            }

            public void RegisterEntity(EntityBase entity, Guid key)
            {
                ValidationHelper.IsNotNull(entity, nameof(entity));

                // Add throws ArgumentException for an Id already registered, including one
                // registered by an earlier call on the same updater.
                entities.Add(key, entity);

                IList<IEntityReference> missingReferences;
                if (unresolvedReferences.TryGetValue(key, out missingReferences))
                {
                    unresolvedReferences.Remove(key);
                    // Within one UpdateEntityReferences call every entity is registered before any
                    // reference is resolved, so this list holds only references parked by an
                    // earlier call on the same updater.
                    foreach (IEntityReference missingReference in missingReferences)
                    {
                        if (missingReference.Id == entity.Id)
                            missingReference.Instance = entity;
                    }
                }
            }

            public bool ResolveTo(EntityBase fromEntity, IEntityReference fromReference, Guid toKey)
            {
                ValidationHelper.IsNotNull(fromEntity, nameof(fromEntity));
                ValidationHelper.IsNotNull(fromReference, nameof(fromReference));

                EntityBase? toEntity;
                if (entities.TryGetValue(toKey, out toEntity))
                {
					// A found target replaces any Instance the reference already had, provided the
					// reference has no Id or its Id equals the key. The method reports a hit even
					// when it does not bind.
					if (!fromReference.Id.HasValue || toKey.Equals(fromReference.Id.Value))
						fromReference.Instance = toEntity;

                    return true;
                }

                IList<IEntityReference>? missingReferences;
                if (!unresolvedReferences.TryGetValue(toKey, out missingReferences))
                {
                    missingReferences = new List<IEntityReference>();
                    unresolvedReferences.Add(toKey, missingReferences);
                }
                missingReferences.Add(fromReference);
                return false;
            }
        }

        #endregion

        private readonly EntityReferenceResolverByKey unresolvedReferencesById;
        private readonly IObjectVisitorContext context;

        public EntityReferenceUpdater(IObjectVisitorContext context)
        {
            ValidationHelper.IsNotNull(context, nameof(context));

            this.context = context;
            unresolvedReferencesById = new EntityReferenceResolverByKey();
        }

        public void UpdateEntityReferences(IEnumerable<EntityBase> entities)
        {
            // The input is copied to an array once because it is enumerated twice, and both passes
            // must see the same entities.
            EntityBase[] entityList = entities.ToArray();
            foreach (EntityBase entity in entityList)
            {
                RegisterEntity(entity);
            }
            foreach (EntityBase entity in entityList)
            {
                Resolve(entity);
            }
        }

        private void RegisterEntity(EntityBase entity)
        {
            ValidationHelper.IsNotNull(entity, nameof(entity));

            RegisterEntityInternal(entity);
            foreach (EmbeddedEntityProperty embeddedEntityProperty in ObjectHelper.GetEmbeddedEntities(entity, context).RecursiveSelect(e => e.Children))
            {
                if (embeddedEntityProperty.Instance != null)
                    RegisterEntityInternal((EntityBase)embeddedEntityProperty.Instance);
            }
        }

        private void Resolve(EntityBase entity)
        {
            ValidationHelper.IsNotNull(entity, nameof(entity));

            EntityReferenceProperty[] entityReferences = ObjectHelper.GetEntityReferences(entity, context);
            foreach (EntityReferenceProperty entityReference in entityReferences)
            {
                // Unlike the resolver, references that are already bound are looked up too, so
                // they end up pointing at the entity in this set with the same Id.
                if (entityReference.Reference.Id.HasValue)
                    ResolveTo(entity, entityReference.Reference, entityReference.Reference.Id.Value);
            }
        }

        private void ResolveTo(EntityBase fromEntity, IEntityReference fromReference, Guid toReferenceId)
        {
            ValidationHelper.IsNotNull(fromEntity, nameof(fromEntity));
            ValidationHelper.IsNotNull(fromReference, nameof(fromReference));
            ValidationHelper.IsValidId(toReferenceId, nameof(toReferenceId));

            // On a miss this writes back the same value, because toReferenceId came from the
            // reference's own Id.
            if (!unresolvedReferencesById.ResolveTo(fromEntity, fromReference, toReferenceId))
                fromReference.Id = toReferenceId;
        }
        
        private void RegisterEntityInternal(EntityBase entity)
        {
            unresolvedReferencesById.RegisterEntity(entity, entity.Id);
        }
    }
}
