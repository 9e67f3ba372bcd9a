using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.Data
{
    /// <summary>
    /// Follows the objects of a repository by id, one instance per id, with the change pending on
    /// each: None for an object read and unchanged, Add, Update or Delete. It is not thread-safe;
    /// the repository locks it.
    /// </summary>
    internal sealed class ObjectTracker
    {
        private readonly IObjectVisitorContext objectVisitorContext;
        private readonly Dictionary<Guid, ObjectTracked> objects;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectTracker"/> class.
        /// </summary>
        /// <param name="objectVisitorContext">The context that tells which members hold the references of the objects.</param>
        public ObjectTracker(IObjectVisitorContext objectVisitorContext)
        {
            ValidationHelper.IsNotNull(objectVisitorContext, nameof(objectVisitorContext));

            this.objectVisitorContext = objectVisitorContext;
            this.objects = new Dictionary<Guid, ObjectTracked>();
        }

        /// <summary>
        /// Follows a new object, to be inserted.
        /// </summary>
        /// <param name="object">The new object.</param>
        /// <exception cref="ObjectTrackerException">An object with the same id is already followed.</exception>
        public void Add(IObjectBase @object)
        {
            ValidationHelper.IsNotNull(@object, nameof(@object));

            this.CheckNotTracked(@object);
            this.objects.Add(@object.Id, new ObjectTracked(@object, ObjectTrackState.Add));
        }

        /// <summary>
        /// Marks an object to be updated, following it when it is not yet; an object to be
        /// inserted stays so.
        /// </summary>
        /// <param name="object">The changed object.</param>
        /// <exception cref="ObjectTrackerException">Another instance has the same id, or the object is to be deleted.</exception>
        public void Update(IObjectBase @object)
        {
            ValidationHelper.IsNotNull(@object, nameof(@object));

            ObjectTracked tracked = this.GetSameInstance(@object);
            if (tracked == null)
            {
                this.objects.Add(@object.Id, new ObjectTracked(@object, ObjectTrackState.Update));
                return;
            }

            if (tracked.State == ObjectTrackState.Delete)
            {
                throw new ObjectTrackerException(StringHelper.FormatCurrentCulture(DataResources.ObjectAlreadyDeleted, @object.Id));
            }

            if (tracked.State == ObjectTrackState.None)
            {
                tracked.State = ObjectTrackState.Update;
            }
        }

        /// <summary>
        /// Marks a followed object to be deleted (an object to be inserted is just dropped), and
        /// follows the objects that reference it, whose references to it are removed when the
        /// changes are saved.
        /// </summary>
        /// <param name="object">The object to delete.</param>
        /// <param name="others">The objects that reference it.</param>
        /// <exception cref="ObjectTrackerException">The object is not followed, another instance has its id, or it is already deleted.</exception>
        public void Delete(IObjectBase @object, IEnumerable<IObjectBase> others)
        {
            ValidationHelper.IsNotNull(@object, nameof(@object));
            ValidationHelper.AllItemsAreNotNull(others, nameof(others));

            ObjectTracked tracked = this.GetSameInstance(@object);
            if (tracked == null)
            {
                throw new ObjectTrackerException(StringHelper.FormatCurrentCulture("The object {0} is not tracked.", @object.Id));
            }

            if (tracked.State == ObjectTrackState.Delete)
            {
                throw new ObjectTrackerException(StringHelper.FormatCurrentCulture(DataResources.ObjectAlreadyDeleted, @object.Id));
            }

            if (tracked.State == ObjectTrackState.Add)
            {
                // Never written, so there is nothing to delete.
                this.objects.Remove(@object.Id);
            }
            else
            {
                tracked.State = ObjectTrackState.Delete;
            }

            foreach (IObjectBase other in others.Where(o => o.Id != @object.Id))
            {
                if (!this.objects.ContainsKey(other.Id))
                {
                    this.objects.Add(other.Id, new ObjectTracked(other, ObjectTrackState.None));
                }
            }
        }

        /// <summary>
        /// Gets the followed object of an id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>The followed object; null when none has the id.</returns>
        public ObjectTracked Get(Guid id)
        {
            return this.objects.TryGetValue(id, out ObjectTracked tracked) ? tracked : null;
        }

        /// <summary>
        /// Gets the followed objects in one of the given states.
        /// </summary>
        /// <param name="state">The states, combined as flags.</param>
        /// <returns>The followed objects in one of the states, in the order they were followed.</returns>
        public IEnumerable<ObjectTracked> Get(ObjectTrackState state)
        {
            return this.objects.Values.Where(tracked => (tracked.State & state) != 0).ToArray();
        }

        /// <summary>
        /// Follows an object read from the repository, unchanged.
        /// </summary>
        /// <param name="object">The object read.</param>
        /// <exception cref="ObjectTrackerException">An object with the same id is already followed.</exception>
        public void Track(IObjectBase @object)
        {
            ValidationHelper.IsNotNull(@object, nameof(@object));

            this.CheckNotTracked(@object);
            this.objects.Add(@object.Id, new ObjectTracked(@object, ObjectTrackState.None));
        }

        /// <summary>
        /// Records that the pending changes are saved: deleted objects are no longer followed and
        /// the others are unchanged.
        /// </summary>
        public void AcceptChanges()
        {
            foreach (ObjectTracked tracked in this.objects.Values.ToArray())
            {
                if (tracked.State == ObjectTrackState.Delete)
                {
                    this.objects.Remove(tracked.Object.Id);
                }
                else
                {
                    tracked.State = ObjectTrackState.None;
                }
            }
        }

        /// <summary>
        /// Removes from objects (their followed instances, following those not yet followed) their
        /// references to an object that goes away, and marks them to be updated.
        /// </summary>
        /// <param name="objects">The objects that reference it.</param>
        /// <param name="reference">The object that goes away, with its embedded entities.</param>
        public void UpdateForRemovingReferences(IEnumerable<IObjectBase> objects, IObjectBase reference)
        {
            ValidationHelper.AllItemsAreNotNull(objects, nameof(objects));
            ValidationHelper.IsNotNull(reference, nameof(reference));

            foreach (IObjectBase @object in objects)
            {
                ObjectTracked tracked = this.Get(@object.Id);
                if (tracked == null)
                {
                    tracked = new ObjectTracked(@object, ObjectTrackState.None);
                    this.objects.Add(@object.Id, tracked);
                }

                if (tracked.State == ObjectTrackState.Delete)
                {
                    continue;
                }

                ObjectHelper.DeleteReferences(tracked.Object, reference, this.objectVisitorContext);
                if (tracked.State == ObjectTrackState.None)
                {
                    tracked.State = ObjectTrackState.Update;
                }
            }
        }

        /// <summary>
        /// Removes from the followed objects that are not deleted their references to the deleted
        /// objects (and to their embedded entities), and marks the unchanged ones among them to be
        /// updated.
        /// </summary>
        public void UpdateNonTrackingObjectsForDeletingReferences()
        {
            IObjectBase[] deletedObjects = this.objects.Values
                .Where(tracked => tracked.State == ObjectTrackState.Delete)
                .Select(tracked => tracked.Object)
                .ToArray();
            if (deletedObjects.Length == 0)
            {
                return;
            }

            // Each id a deleted object takes away, with the object it belongs to.
            var deletedObjectsById = new Dictionary<Guid, IObjectBase>();
            foreach (IObjectBase deletedObject in deletedObjects)
            {
                deletedObjectsById[deletedObject.Id] = deletedObject;
                foreach (EmbeddedEntityProperty embeddedEntity in ObjectHelper.GetEmbeddedEntities(deletedObject, this.objectVisitorContext)
                    .RecursiveSelect(e => e.Children)
                    .Where(e => e.Instance != null))
                {
                    deletedObjectsById[embeddedEntity.Instance.Id] = deletedObject;
                }
            }

            foreach (ObjectTracked tracked in this.objects.Values.Where(t => t.State != ObjectTrackState.Delete))
            {
                IObjectBase[] referencedDeletedObjects = ObjectHelper.GetEntityReferences(tracked.Object, this.objectVisitorContext)
                    .Where(r => r.Reference.Id.HasValue && deletedObjectsById.ContainsKey(r.Reference.Id.Value))
                    .Select(r => deletedObjectsById[r.Reference.Id.Value])
                    .Distinct()
                    .ToArray();
                if (referencedDeletedObjects.Length == 0)
                {
                    continue;
                }

                foreach (IObjectBase deletedObject in referencedDeletedObjects)
                {
                    ObjectHelper.DeleteReferences(tracked.Object, deletedObject, this.objectVisitorContext);
                }

                if (tracked.State == ObjectTrackState.None)
                {
                    tracked.State = ObjectTrackState.Update;
                }
            }
        }

        /// <summary>
        /// Gets the followed object of the id of an object, which must be that same instance.
        /// </summary>
        private ObjectTracked GetSameInstance(IObjectBase @object)
        {
            ObjectTracked tracked = this.Get(@object.Id);
            if (tracked != null && !ReferenceEquals(tracked.Object, @object))
            {
                throw new ObjectTrackerException(StringHelper.FormatCurrentCulture(DataResources.ObjectSameIdAlreadyTracked, @object.Id));
            }

            return tracked;
        }

        private void CheckNotTracked(IObjectBase @object)
        {
            ObjectTracked tracked = this.Get(@object.Id);
            if (tracked != null)
            {
                string message = ReferenceEquals(tracked.Object, @object) ? DataResources.ObjectAlreadyTracked : DataResources.ObjectSameIdAlreadyTracked;
                throw new ObjectTrackerException(StringHelper.FormatCurrentCulture(message, @object.Id));
            }
        }
    }
}
