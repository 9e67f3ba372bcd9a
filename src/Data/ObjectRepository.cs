using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using FendaVia.Em2s.Collections;
using FendaVia.Em2s;

namespace FendaVia.Em2s.Data
{
	internal sealed class ObjectRepository
	{
		#region Fields

		private readonly IObjectRepositoryProviderFactory providerFactory;
		private readonly ObjectTracker tracker;
		private readonly EntityReferenceResolver entityReferenceResolver;
		private readonly ObjectRepositoryContext context;
		private readonly IList<ObjectDependencyPersistenceConstraint> persistancesConstraints;

		#endregion

		#region Constructors

		public ObjectRepository(IObjectRepositoryProviderFactory providerFactory, ObjectRepositoryContext context)
		{
			ValidationHelper.IsNotNull(providerFactory, "providerFactory");
			ValidationHelper.IsNotNull(context, "context");

			this.providerFactory = providerFactory;
			this.context = context;
			this.entityReferenceResolver = new EntityReferenceResolver(this.context.ObjectVisitorContext);
			this.tracker = new ObjectTracker(this.context.ObjectVisitorContext);
			this.persistancesConstraints = new List<ObjectDependencyPersistenceConstraint>();
		}

		#endregion

		#region CRUD

		/// <summary>
		/// Validates property criteria against every requested type before querying, then returns
		/// tracked instances, so an object loaded twice resolves to the same instance.
		/// </summary>
		public IObjectBase[] Find(ObjectCriteria criteria)
		{
			ValidationHelper.IsNotNull(criteria, "criteria");

			// Check criteria
			if (criteria.Properties.Count > 0)
			{
				// Property names are resolved per type, so property criteria without at least one
				// type cannot be checked and are rejected.
				if (criteria.Types.Count == 0)
				{
					throw new ArgumentException(DataResources.ObjectTypeNotSpecifiedWithPropertiesCriteria, "criteria");
				}

				foreach (Type type in criteria.Types)
				{
					foreach (ObjectPropertyCriteria propertyCriteria in criteria.Properties)
					{
						PropertyInfo property = ReflectionHelper.GetPropertyFromDataMemberName(type, propertyCriteria.Name);
						if (property == null)
						{
							throw new ArgumentException(StringHelper.FormatCurrentCulture(DataResources.PropertyDoesNotExists, propertyCriteria.Name, type), "criteria");
						}
						if (!this.context.ObjectVisitorContext.IsDiscoverable(property))
						{
							throw new ArgumentException(StringHelper.FormatCurrentCulture(DataResources.PropertyIsNotPersistable, property.Name), "criteria");
						}

						// Only string properties accept operators other than Equal; any other
						// operator on a non-string property throws.
						if (!TypeHelper.IsString(property.PropertyType) && propertyCriteria.Operator != ObjectPropertyOperatorCriteria.Equal)
						{
							throw new ArgumentException(StringHelper.FormatCurrentCulture(DataResources.OperatorNotSupported, propertyCriteria.Operator, property.PropertyType, propertyCriteria.Name), "criteria");
						}
					}
				}
			}

			// Search objects
			IObjectBase[] objects;
			using (IObjectRepositoryProvider provider = this.providerFactory.Create(this.context))
			{
				objects = provider.Find(criteria);
			}

			// Ignore mapping persistent entities if needed
			if (criteria.IgnoreMappingEntities == true)
			{
				objects = objects.Where(o => !(o is AttachedEntityMapping)).ToArray();
			}

			// Update loaded objects; the latest published objects are not the copies the tracker
			// holds for this repository's user, so they are not tracked.
			lock (this.tracker)
			{
				for (int i = 0; i < objects.Length && criteria.Latest != true; i++)
				{
					// Track swaps in an already-tracked instance when one exists, so callers never
					// get a second copy of an object the tracker holds.
					objects[i] = this.Track(objects[i]);
				}
			}

			// Add children to entities
			if (criteria.FlattenEmbedded)
			{
				objects = ObjectHelper.FlattenEmbeddedEntities(objects, this.context.ObjectVisitorContext).ToArray();
			}

			return objects;
		}

		public void Add(IObjectBase @object)
		{
			ValidationHelper.IsNotNull(@object, "object");

			this.tracker.Add(@object);
		}

		/// <summary>
		/// When the object has embedded entities, the stored copy is loaded to compare old and new
		/// embedded values; a missing stored copy means it was deleted meanwhile and raises an
		/// optimistic concurrency error.
		/// </summary>
		public void Update(IObjectBase @object)
		{
			ValidationHelper.IsNotNull(@object, "object");

			// Update objects' lifetimes and dependencies
			EmbeddedEntityProperty[] embeddedEntityProperties = ObjectHelper.GetEmbeddedEntities(@object, this.context.ObjectVisitorContext).ToArray();
			lock (this.tracker)
			{
				if (embeddedEntityProperties.Length > 0)
				{
					ObjectCriteria criteria = new ObjectCriteria();
					criteria.ObjectIds.Add(@object.Id);

					IObjectBase objectInDatabase;
					using (IObjectRepositoryProvider provider = this.providerFactory.Create(this.context))
					{
						objectInDatabase = provider.Find(criteria).SingleOrDefault();
					}

					if (objectInDatabase == null)
					{
						throw new OptimisticConcurrencyException(StringHelper.FormatCurrentCulture(DataResources.ObjectAlreadyDeleted, @object.Id));
					}

					EmbeddedEntityProperty[] embeddedEntityPropertiesInDatabase = ObjectHelper.GetEmbeddedEntities(objectInDatabase, this.context.ObjectVisitorContext).ToArray();
					this.UpdateEmbeddedEntities(@object, embeddedEntityProperties, embeddedEntityPropertiesInDatabase);
				}

				this.tracker.Update(@object);
			}
		}

		/// <remarks>
		/// For ensuring that the update operation can be done when object relationship exist but we don't know them, we enumerate all the 
		/// references right here. Otherwise, this creates a lot of network trafic because each time a dependency is required. The best
		/// way to do is to flag the Object as "deleteing" with no content for flagging it for other threads (subtle thread race).
		/// </remarks>
		public void Delete(IObjectBase @object)
		{
			ValidationHelper.IsNotNull(@object, "object");

			// Referencing objects are read before taking the lock so the provider query does not
			// run while the tracker is held.
			IObjectBase[] otherObjects = this.GetObjectsReferenced(@object);
			lock (this.tracker)
			{
				this.tracker.Delete(@object, otherObjects);

				// Each other object referencing the deleted one gets a constraint tying its id to the
				// deleted id; the deleted object itself is excluded so it never constrains itself.
				foreach (IObjectBase o in otherObjects.Where(o => o.Id != @object.Id))
				{
					this.persistancesConstraints.Add(new ObjectDependencyPersistenceConstraint(o.Id, @object.Id));
				}
			}
		}

		/// <summary>
		/// Objects with no persistable properties are ignored; the rest are added when absent from
		/// storage and updated when present, decided by one batched lookup.
		/// </summary>
		public void Save(IEnumerable<IObjectBase> objects)
		{
			ValidationHelper.AllItemsAreNotNull(objects, "objects");

			lock (this.tracker)
			{
				// Ignore object that does not have any properties
				IObjectBase[] objectsWithPropertiesToPersist = objects.Where(@object => this.ContainsPropertiesToPersists(@object)).ToArray();

				// Check does the objects exist
				ObjectCriteria criteria = new ObjectCriteria();
				criteria.ObjectIds.AddRange(objectsWithPropertiesToPersist.Select(@object => @object.Id));

				IDictionary<Guid, IObjectBase> objectsInDatabaseById;
				using (IObjectRepositoryProvider provider = this.providerFactory.Create(this.context))
				{
					objectsInDatabaseById = provider.Find(criteria).ToDictionary(objectDatabase => objectDatabase.Id);
				}
				
				// Attach or update objects
				foreach (IObjectBase @object in objectsWithPropertiesToPersist)
				{
					IObjectBase objectInDatabase;
					if (!objectsInDatabaseById.TryGetValue(@object.Id, out objectInDatabase))
					{
						// Attach object
						this.Add(@object);
					}
					else
					{
						// Update object
						this.Update(@object);
					}
				}
			}
		}

		/// <summary>
		/// Copies stored values onto the given objects; objects not found in storage are left
		/// unchanged and nothing is tracked.
		/// </summary>
		public void Fill(IEnumerable<IObjectBase> objects)
		{
			ValidationHelper.AllItemsAreNotNull(objects, "objects");

			// Ignore object that does not have any properties
			IObjectBase[] objectsWithPropertiesToPersist = objects.Where(@object => this.ContainsPropertiesToPersists(@object)).ToArray();

			// Find ojects with identifiers
			ObjectCriteria criteria = new ObjectCriteria();
			criteria.ObjectIds.AddRange(objectsWithPropertiesToPersist.Select(@object => @object.Id));

			IDictionary<Guid, IObjectBase> objectsInDatabaseById;
			using (IObjectRepositoryProvider provider = this.providerFactory.Create(this.context))
			{
				objectsInDatabaseById = provider.Find(criteria).ToDictionary(objectDatabase => objectDatabase.Id);
			}

			// Apply values
			foreach (IObjectBase @object in objectsWithPropertiesToPersist)
			{
				IObjectBase objectInDatabase;
				if (objectsInDatabaseById.TryGetValue(@object.Id, out objectInDatabase))
				{
					// Apply values
					ObjectHelper.ApplyValues(@object, objectInDatabase, this.context.ObjectVisitorContext, true);
				}
			}
		}

		public ObjectRepositorySaveChangesResult SaveChanges(ObjectRepositorySaveChangesOptions options)
		{
			ValidationHelper.IsNotNull(options, "options");

			lock (this.tracker)
			{
				// Must run before the graph is built so references to deleted objects are
				// reflected in the tracked states gathered next.
				this.tracker.UpdateNonTrackingObjectsForDeletingReferences();

				bool commitOccurs;
				// Get graph of dependencies
				ObjectDependencyPersistenceGraph graph = new ObjectDependencyPersistenceGraph(this.context.ObjectVisitorContext);
				IEnumerable<ObjectTracked> objectsTracked = this.tracker.Get(ObjectTrackState.Add | ObjectTrackState.Update | ObjectTrackState.Delete);
				foreach (ObjectTracked objectTracked  in objectsTracked)
				{
					graph.Add(objectTracked);
				}
				foreach (ObjectDependencyPersistenceConstraint constraint in this.persistancesConstraints)
				{
					graph.Add(constraint);
				}
				// Steps come out in dependency order, so everything in one step is written only
				// after earlier steps, keeping referenced rows present when referencing rows are
				// written.
				GraphExplorationStep<ObjectPersistenceAction>[] explorationSteps = graph.GetExplorationSteps();

				// Save changes and accept all changes
				List<Guid> objectIds = new List<Guid>();
				if (explorationSteps.Any())
				{
					using (IObjectRepositoryProvider provider = this.providerFactory.Create(this.context))
					{
						int totalItemsCount = explorationSteps.Sum(step => step.Values.Count);
						int currentItemIndex = 0;
						foreach (GraphExplorationStep<ObjectPersistenceAction> step in explorationSteps)
						{
							foreach (ObjectPersistenceAction persistenceAction in step.Values)
							{
								// Keep objects in mind
								objectIds.Add(persistenceAction.Object.Id);

								// Report progress at each iteration in order to handle event-based implementations, as this is safe
								options.Progress.Report(currentItemIndex, totalItemsCount);

								// Apply entities references
								foreach (IEntityReferenceChange entityReferenceChange in persistenceAction.EntityReferenceChanges)
								{
									entityReferenceChange.ApplyChange();
								}

								if (persistenceAction.Type == ObjectPersistenceActionType.Add)
								{
									provider.Add(persistenceAction.Object);
								}
								else if (persistenceAction.Type == ObjectPersistenceActionType.Update)
								{
									provider.Update(persistenceAction.Object);
								}
								else
								{
									provider.Delete(persistenceAction.Object);
								}

								currentItemIndex++;
							}
						}
						// One commit covers all steps; tracker changes and constraints are cleared
						// only after it returns, so a failing commit leaves them pending for a
						// retry.
						provider.Commit();
					}

					this.tracker.AcceptChanges();
					this.persistancesConstraints.Clear();

					commitOccurs = true;
				}
				else
				{
					commitOccurs = false;
				}
				// Completion is reported even when nothing was written.
				options.Progress.Report(1m);

				return new ObjectRepositorySaveChangesResult(commitOccurs, objectIds);
			}
		}

		/// <summary>
		/// Returns the tracked instance for the object's id, loading it when not yet tracked, and
		/// copies the given values onto it when they differ.
		/// </summary>
		public TObject ApplyCurrentValues<TObject>(TObject @object) where TObject : class, IObjectBase
		{
			ValidationHelper.IsNotNull(@object, "object");

			ObjectTracked objectReferenceInDatabase;
			lock (this.tracker)
			{
				objectReferenceInDatabase = this.tracker.Get(@object.Id);
				if (objectReferenceInDatabase == null)
				{
					// Find object reference in database
					ObjectCriteria criteria = new ObjectCriteria();
					criteria.ObjectIds.Add(@object.Id);
					TObject objectReference = (TObject) this.Find(criteria).SingleOrDefault();
					if (objectReference == null)
					{
						throw new InvalidOperationException(StringHelper.FormatCurrentCulture(DataResources.ApplyValuesOfNonExistingObject, @object.Id));
					}
					objectReferenceInDatabase = this.tracker.Get(objectReference.Id);
				}
			}
			// Values cannot be applied to an object already marked for deletion in this session.
			if (objectReferenceInDatabase.State == ObjectTrackState.Delete)
			{
				throw new InvalidOperationException(StringHelper.FormatCurrentCulture(DataResources.ApplyValuesOfDeletedObject, @object.Id));
			}

			if (objectReferenceInDatabase.Object != @object)
			{
				ObjectComparer comparer = new ObjectComparer(new ObjectComparerOptions());
				ObjectComparerResults comparisionResult = comparer.Compare(objectReferenceInDatabase.Object, @object, this.context.ObjectVisitorContext);
				if (!comparisionResult.AreEqual)
				{
					// Apply values
					ObjectHelper.ApplyValues(objectReferenceInDatabase.Object, @object, this.context.ObjectVisitorContext);
					// Objects already marked Add or Update are written with their new values
					// anyway; only unchanged ones need to be flagged for update.
					if (objectReferenceInDatabase.State == ObjectTrackState.None)
					{
						// Update object
						this.Update(objectReferenceInDatabase.Object);
					}
				}
			}

			return (TObject) objectReferenceInDatabase.Object;
		}

		#endregion

		#region Private methods

		private static readonly IReadOnlyCollection<EmbeddedEntityProperty> NoEmbeddedEntityProperties = new EmbeddedEntityProperty[0];

		private bool ContainsPropertiesToPersists(IObjectBase @object)
		{
			return this.context.GetProperties(@object.GetType()).Any();
		}

		private IObjectBase[] GetObjectsReferenced(IObjectBase @object)
		{
			ObjectCriteria objectCriteria = new ObjectCriteria();
			objectCriteria.ReferenceId = @object.Id;

			using (IObjectRepositoryProvider provider = this.providerFactory.Create(this.context))
			{
				return provider.Find(objectCriteria);
			}
		}

		/// <summary>
		/// Must be called under the tracker lock; the lock here is reentrant for the same thread.
		/// </summary>
		private IObjectBase Track(IObjectBase @object)
		{
			lock (this.tracker)
			{
				// Keep entity reference
				ObjectTracked objectTracked = this.tracker.Get(@object.Id);
				if (objectTracked != null)
				{
					return objectTracked.Object;
				}

				// Track entity
				this.tracker.Track(@object);

				// Track entity references
				EntityBase entity = @object as EntityBase;
				if (entity != null)
				{
					this.entityReferenceResolver.RegisterEntity(entity);
					this.entityReferenceResolver.Resolve(entity);
				}

				return @object;
			}
		}

		/// <summary>
		/// Walks the new and stored embedded entity trees in parallel by path. A replaced or
		/// removed instance drops references to the old one; an instance appearing where none
		/// existed orders this object before others.
		/// </summary>
		private void UpdateEmbeddedEntities(IObjectBase @object, IReadOnlyCollection<EmbeddedEntityProperty> embeddedEntityProperties, IReadOnlyCollection<EmbeddedEntityProperty> existingEmbeddedEntityProperties)
		{
			foreach (EmbeddedEntityProperty embeddedEntityProperty in embeddedEntityProperties)
			{
				// Do the embedded entity property already exists ?
				EmbeddedEntityProperty existingEmbeddedEntityProperty = existingEmbeddedEntityProperties.SingleOrDefault(p => p.Path.IsEquivalentTo(embeddedEntityProperty.Path));
				if (existingEmbeddedEntityProperty != null)
				{
					// Have the embedded entity instances changed ?
					if (existingEmbeddedEntityProperty.Id != null)
					{
						if (existingEmbeddedEntityProperty.Id != embeddedEntityProperty.Id)
						{
							// Remove old references
							this.DeleteEmbeddedEntityReferences(@object, existingEmbeddedEntityProperty);
						}
					}
					else if (embeddedEntityProperty.Id != null)
					{
						// Ensure that the object is saved before the change in order to not break database relationships
						this.persistancesConstraints.Add(new ObjectDependencyPersistenceConstraint(@object.Id, null));
					}

					// Iterate in childrens
					this.UpdateEmbeddedEntities(@object, embeddedEntityProperty.Children, existingEmbeddedEntityProperty.Children);
				}
				else
				{
					// The embedded entity is a new value
					this.UpdateEmbeddedEntities(@object, embeddedEntityProperty.Children, NoEmbeddedEntityProperties);
				}
			}

			// Check existing embedded entity properties that are no more valid
			foreach (EmbeddedEntityProperty existingEmbeddedEntityProperty in existingEmbeddedEntityProperties.Where(p => p.Instance != null))
			{
				EmbeddedEntityProperty embeddedEntityProperty = embeddedEntityProperties.SingleOrDefault(p => p.Path.IsEquivalentTo(existingEmbeddedEntityProperty.Path));
				if (embeddedEntityProperty == null)
				{
					// Remove old references
					this.DeleteEmbeddedEntityReferences(@object, existingEmbeddedEntityProperty);

					// Iterate in children
					this.UpdateEmbeddedEntities(@object, NoEmbeddedEntityProperties, existingEmbeddedEntityProperty.Children);
				}
			}
		}

		private void DeleteEmbeddedEntityReferences(IObjectBase @object, EmbeddedEntityProperty existingEmbeddedEntityProperty)
		{
			// Sort out deleted entities that do not reference current object
			// Retreive references from database instead of tracker as the references implement a reference count algorithm
			// and cannot accepts strong references, which implies null value at reload
			IObjectBase[] referedEntities = this.GetObjectsReferenced(existingEmbeddedEntityProperty.Instance);

			// Mark deleted entities for only considering them from the tracker
			this.tracker.UpdateForRemovingReferences(referedEntities, existingEmbeddedEntityProperty.Instance);

			// Ensure that removale of references is always done
			foreach (IObjectBase o in referedEntities.Where(o => o.Id != @object.Id))
			{
				this.persistancesConstraints.Add(new ObjectDependencyPersistenceConstraint(o.Id, @object.Id));
			}
		}

		#endregion
	}
}
