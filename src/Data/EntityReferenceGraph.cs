/*
 * Records entity references between tracked objects in both directions. For each added object it
 * stores the ids that object references, and for each referenced id it stores the ids of the
 * objects referencing it. Entities embedded in an added object are folded into that object, the
 * root. References to an embedded id are rewritten to the root id, both for objects added later
 * and, through AddEmbeddedEntity, for sets already stored. GetReferences and GetReferencedObjects
 * read the two maps and return an empty sequence for an unknown id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using Contract = System.Diagnostics.Contracts.ContractReboot;

namespace FendaVia.Em2s.Data
{
    internal sealed class EntityReferenceGraph
    {
        private static readonly IEnumerable<Guid> EmptyEnumerable = Enumerable.Empty<Guid>();

        /// <summary>
        /// Maps an object id to the set of ids it references, with embedded ids already replaced by
        /// their root id.
        /// </summary>
        private readonly IDictionary<Guid, HashSet<Guid>> objects;
        /// <summary>
        /// The inverse of objects: maps a referenced id to the set of ids of the added objects that
        /// reference it.
        /// </summary>
        private readonly IDictionary<Guid, HashSet<Guid>> referencedObjects;
        /// <summary>
        /// Maps an embedded entity id to the id of the added object that contains it.
        /// </summary>
        private readonly IDictionary<Guid, Guid> embeddedEntities;
        private readonly IObjectVisitorContext objectVisitorContext;

        public EntityReferenceGraph(IObjectVisitorContext objectVisitorContext)
        {
            objectVisitorContext.IsNotNull(nameof(objectVisitorContext));

            this.objectVisitorContext = objectVisitorContext;
            objects = new Dictionary<Guid, HashSet<Guid>>();
            referencedObjects = new Dictionary<Guid, HashSet<Guid>>();
            embeddedEntities = new Dictionary<Guid, Guid>();
        }

        public void Add(IObjectBase @object)
        {
            @object.IsNotNull(nameof(@object));
            // Each object may be added only once. Embedded ids must also be new, because
            // Dictionary.Add throws on a repeated key.
            Contract.Assert(!objects.ContainsKey(@object.Id));

            // Embedded entities are registered first, walking Children recursively and skipping
            // null instances, so the rewrite below already knows them.
            foreach (var embeddedEntityProperty in @object.GetEmbeddedEntities(objectVisitorContext).RecursiveSelect(e => e.Children).Where(e => e.Instance != null).Select(e => ((IObjectBase)e.Instance).Id))
            {
                AddEmbeddedEntity(embeddedEntityProperty, @object.Id);
            }

            var references = new HashSet<Guid>(@object.GetEntityReferences(objectVisitorContext).Select(reference => reference.Reference.Id!.Value));
            // Iterates over a copy because the set changes inside the loop. For example, if A
            // references B and B is embedded in C, A's set {B} becomes {C}; a set {B, C} collapses
            // to {C}.
            foreach (var reference in references.ToArray())
            {
                if (embeddedEntities.TryGetValue(reference, out var rootId))
                {
                    references.Remove(reference);
                    references.Add(rootId);
                }
            }

            objects.Add(@object.Id, references);

            foreach (var reference in references)
            {
                if (!referencedObjects.TryGetValue(reference, out var referenceDependencies))
                {
                    referenceDependencies = new HashSet<Guid>();
                    referencedObjects.Add(reference, referenceDependencies);
                }
                referenceDependencies.Add(@object.Id);
            }
        }

        public IEnumerable<Guid> GetReferences(IObjectBase @object)
        {
            @object.IsNotNull(nameof(@object));

            // Returns the stored set itself, so later Add calls can change what the caller sees.
            return objects.TryGetValue(@object.Id, out var result) ? result : EmptyEnumerable;
        }

        public IEnumerable<Guid> GetReferencedObjects(IObjectBase @object)
        {
            @object.IsNotNull(nameof(@object));

            return referencedObjects.TryGetValue(@object.Id, out var result) ? result : EmptyEnumerable;
        }

        private void AddEmbeddedEntity(Guid embeddedEntityId, Guid rootId)
        {
            embeddedEntities.Add(embeddedEntityId, rootId);

            // References to the embedded id that were recorded by objects added earlier are moved
            // under the root id.
            if (referencedObjects.TryGetValue(embeddedEntityId, out var referencedSet))
            {
                referencedObjects.Remove(embeddedEntityId);

                // When the root already has its own referencing set, the moved set is merged
                // into it.
                if (referencedObjects.TryGetValue(rootId, out var rootSet))
                {
                    rootSet.UnionWith(referencedSet);
                }
                else
                {
                    referencedObjects.Add(rootId, referencedSet);
                }
            }

            // Scans every stored reference set so that no set keeps the embedded id once it has a
            // root.
            foreach (var references in objects.Values)
            {
                if (references.Contains(embeddedEntityId))
                {
                    references.Remove(embeddedEntityId);
                    references.Add(rootId);
                }
            }
        }
    }
}
