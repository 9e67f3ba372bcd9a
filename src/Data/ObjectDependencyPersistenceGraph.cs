/*
 * Builds the graph that orders the persistence of tracked objects. Each tracked object becomes an
 * Add, Update or Delete action node. An edge from one node to another orders the first ahead of
 * the second, and edges are derived from references kept in a shared EntityReferenceGraph. Adding
 * an object compares it only with objects already added, in both reference directions, so each
 * pair is ordered once whatever the insertion order. A cycle is resolved by moving the affected
 * references into an extra Update action. Explicit constraints go through
 * Add(ObjectDependencyPersistenceConstraint), which needs its objects to be added already.
 */
using FendaVia.Em2s.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.Data
{
    internal sealed class ObjectDependencyPersistenceGraph
    {
        /// <summary>
        /// Maps an object id to its main action node. Update nodes created to resolve cycles are
        /// kept only in objectsGraph.
        /// </summary>
        private readonly IDictionary<Guid, Node<ObjectPersistenceAction, Object>> objects;
        private readonly Graph<ObjectPersistenceAction, Object> objectsGraph;
        private readonly EntityReferenceGraph entityReferenceGraph;
        private readonly IObjectVisitorContext objectVisitorContext;

        public ObjectDependencyPersistenceGraph(IObjectVisitorContext objectVisitorContext)
        {
            objectVisitorContext.IsNotNull(nameof(objectVisitorContext));

            this.objectVisitorContext = objectVisitorContext;
            objects = new Dictionary<Guid, Node<ObjectPersistenceAction, Object>>();
            objectsGraph = new Graph<ObjectPersistenceAction, Object>();
            entityReferenceGraph = new EntityReferenceGraph(objectVisitorContext);
        }

        public void Add(ObjectTracked @object)
        {
            @object.IsNotNull(nameof(@object));
            // State None is rejected. GetPersistenceActionType maps any state other than Add or
            // Update to Delete.
            @object.State.AreNotEqual(ObjectTrackState.None);

            entityReferenceGraph.Add(@object.Object);

            var node = objectsGraph.AddNode(new ObjectPersistenceAction(@object.Object, GetPersistenceActionType(@object.State)));
            objects.Add(@object.Object.Id, node);

            var references = entityReferenceGraph.GetReferences(@object.Object).Where(referenceId => referenceId != @object.Object.Id); // Reference on itself are ignored

            // Handle Outbound references
            foreach (var reference in references)
            {
                if (objects.TryGetValue(reference, out var referenceNode))
                {
                    // An updated object goes before a deleted target, so the reference is dropped
                    // first, and after an added target, so the target exists. An updated target
                    // imposes no order.
                    if (node.Value.Type == ObjectPersistenceActionType.Update)
                    {
                        if (referenceNode.Value.Type == ObjectPersistenceActionType.Delete)
                        {
                            objectsGraph.AddEdge(node, referenceNode);
                        }
                        else if (referenceNode.Value.Type == ObjectPersistenceActionType.Add)
                        {
                            objectsGraph.AddEdge(referenceNode, node);
                        }
                    }
                    else if (node.Value.Type == ObjectPersistenceActionType.Add)
                    {
                        // A new object needs every referenced object persisted first, whatever
                        // that object's action, unless the edge would close a cycle.
                        AddDependencyWithAddActionCycleChecking(referenceNode, node);
                    }
                    else
                    {
                        // For a delete, a deleted referenced object goes after it; any other
                        // action of the referenced object comes before it.
                        if (referenceNode.Value.Type == ObjectPersistenceActionType.Delete)
                        {
                            objectsGraph.AddEdge(node, referenceNode);
                        }
                        else
                        {
                            objectsGraph.AddEdge(referenceNode, node);
                        }
                    }
                }
            }

            var referencedObjects = entityReferenceGraph.GetReferencedObjects(@object.Object).Where(referenceId => referenceId != @object.Object.Id); // Reference on itself are ignored

            // Handle Inbound references
            foreach (var referencedObject in referencedObjects)
            {
                if (objects.TryGetValue(referencedObject, out var referencedObjectNode))
                {
                    // Inbound: a deleted object goes after each tracked object that references it,
                    // and an added one goes before them. An updated object adds no edge here.
                    if (node.Value.Type == ObjectPersistenceActionType.Delete)
                    {
                        objectsGraph.AddEdge(referencedObjectNode, node);
                    }
                    else if (node.Value.Type == ObjectPersistenceActionType.Add)
                    {
                        AddDependencyWithAddActionCycleChecking(node, referencedObjectNode);
                    }
                }
            }
        }

        public void Add(ObjectDependencyPersistenceConstraint constraint)
        {
            constraint.IsNotNull(nameof(constraint));

            if (constraint.After != null)
            {
                AddDependencyPersistenceConstraint(constraint.Before, constraint.After.Value);
            }
            else
            {
                // A null After expands to one constraint for each tracked object that references
                // Before. Before must already be tracked, or the dictionary indexer throws.
                foreach (var referenced in entityReferenceGraph.GetReferencedObjects(objects[constraint.Before].Value.Object).Where(id => id != constraint.Before))
                {
                    AddDependencyPersistenceConstraint(constraint.Before, referenced);
                }
            }
        }

        public GraphExplorationStep<ObjectPersistenceAction>[] GetExplorationSteps()
        {
            return objectsGraph.GetExplorationSteps();
        }

        private static ObjectPersistenceActionType GetPersistenceActionType(ObjectTrackState state)
        {
            if (state == ObjectTrackState.Add)
            {
                return ObjectPersistenceActionType.Add;
            }
            else if (state == ObjectTrackState.Update)
            {
                return ObjectPersistenceActionType.Update;
            }
            else
            {
                return ObjectPersistenceActionType.Delete;
            }
        }

        /// <summary>
        /// Depth-first search over successors that returns true when to is reachable from from,
        /// including when the two are the same node.
        /// </summary>
        private static bool IsCycle(Node<ObjectPersistenceAction, Object> from, Node<ObjectPersistenceAction, Object> to)
        {
            if (from == to)
            {
                return true;
            }

            foreach (var n in from.Successors)
            {
                if (IsCycle(n, to))
                {
                    return true;
                }
            }

            return false;
        }

        private void AddDependencyPersistenceConstraint(Guid before, Guid after)
        {
            var nodeAfter = objects[after];
            var nodeBefore = objects[before];

            // If After already reaches Before, an edge from Before to After would close a cycle.
            if (IsCycle(nodeAfter, nodeBefore))
            {
                // if we have a cycle between to update nodes, we don't have to handle it
                if (nodeAfter.Value.Type == ObjectPersistenceActionType.Update && nodeBefore.Value.Type == ObjectPersistenceActionType.Update)
                {
                    return;
                }

                // Instead of that edge, an Update of Before's object removes its references to
                // After and is ordered ahead of After. An existing Update node for Before is
                // reused; SingleOrDefault throws if more than one exists.
                var referencesAfter = nodeBefore.Value.Object.GetEntityReferences(objectVisitorContext).Where(reference => reference.Reference.Id == after).Select(reference => reference.Reference);
                var beforeUpdateAction = objectsGraph.Nodes.SingleOrDefault(node => node.Value.Object.Id == before && node.Value.Type == ObjectPersistenceActionType.Update);

                if (beforeUpdateAction == null)
                {
                    beforeUpdateAction = objectsGraph.AddNode(new ObjectPersistenceAction(nodeBefore.Value.Object, ObjectPersistenceActionType.Update));
                }

                foreach (var reference in referencesAfter)
                {
                    beforeUpdateAction.Value.AddEntityReferenceChange(new RemoveEntityReferenceChange(reference));
                }

                objectsGraph.AddEdge(beforeUpdateAction, nodeAfter);
            }
            else
            {
                objectsGraph.AddEdge(nodeBefore, nodeAfter);
            }
        }

        /// <summary>
        /// Orders from ahead of to. At both call sites, to's object references from's object. When
        /// that order would close a cycle, those references are deferred to a later Update of to's
        /// object.
        /// </summary>
        private void AddDependencyWithAddActionCycleChecking(Node<ObjectPersistenceAction, Object> from, Node<ObjectPersistenceAction, Object> to)
        {
            var referencesTo = to.Value.Object.GetEntityReferences(objectVisitorContext).Where(reference => reference.Reference.Id == from.Value.Object.Id).Select(reference => reference.Reference);

            // Example: A references B and B references A, both added, with A tracked first. Adding
            // B makes the edge A→B. The inbound pass then asks for B ahead of A, and A already
            // reaches B. Update(A) is created after B, A's Add drops its reference to B, and
            // Update(A) restores it.
            if (IsCycle(to, from))
            {
                // Reuses an Update of to's object already placed after from, so that repeated
                // cycles share one node. SingleOrDefault throws if there are several.
                var updateAction = from.Successors.SingleOrDefault(node => node.Value.Object == to.Value.Object);

                if (updateAction == null)
                {
                    updateAction = objectsGraph.AddNode(new ObjectPersistenceAction(to.Value.Object, ObjectPersistenceActionType.Update));
                    objectsGraph.AddEdge(from, updateAction);
                }

                foreach (var reference in referencesTo)
                {
                    // The Add of to goes out without these references, and the Update after from
                    // puts them back.
                    to.Value.AddEntityReferenceChange(new RemoveEntityReferenceChange(reference));
                    updateAction.Value.AddEntityReferenceChange(new RestoreEntityReferenceChange(reference));
                }
            }
            else
            {
                objectsGraph.AddEdge(from, to);
            }
        }
    }
}
