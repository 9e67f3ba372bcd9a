/*
 * Pairs one object with an add, update or delete action and gathers the entity reference changes
 * that go with that action. Changes are added through AddEntityReferenceChange and read back
 * through a read-only view. In ObjectRepository.SaveChanges, each change is applied just before
 * the provider persists the object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FendaVia.Em2s;

namespace FendaVia.Em2s.Data
{
	internal sealed class ObjectPersistenceAction
	{
		#region Fields

		private readonly IList<IEntityReferenceChange> entityReferenceChanges;
		/// <summary>
		/// Wraps the same list without copying it, so later additions show up here while callers
		/// still cannot change the list.
		/// </summary>
		private readonly ReadOnlyCollection<IEntityReferenceChange> entityReferenceChangesCollection;
		private readonly IObjectBase @object;
		private readonly ObjectPersistenceActionType action;

		#endregion

		#region Constructors

		public ObjectPersistenceAction(IObjectBase @object, ObjectPersistenceActionType action)
		{
			ValidationHelper.IsNotNull(@object, "object");
			ValidationHelper.IsDefined(action, "action");

			this.@object = @object;
			this.action = action;
			this.entityReferenceChanges = new List<IEntityReferenceChange>();
			this.entityReferenceChangesCollection = new ReadOnlyCollection<IEntityReferenceChange>(this.entityReferenceChanges);
		}

		#endregion

		#region Properties

		public IObjectBase Object
		{
			get { return this.@object; }
		}

		public ObjectPersistenceActionType Type
		{
			get { return this.action; }
		}

		public ReadOnlyCollection<IEntityReferenceChange> EntityReferenceChanges
		{
			get { return this.entityReferenceChangesCollection; }
		}

		#endregion

		#region Public methods

		public void AddEntityReferenceChange(IEntityReferenceChange entityReferenceChange)
		{
			ValidationHelper.IsNotNull(entityReferenceChange, "entityReferenceChange");

			// A change is dropped when one of the same runtime type with an equal Reference
			// (compared with ==) is already held. Two changes of one type on the same reference
			// keep only the first. Changes of different types on that reference are both kept.
			if (!this.entityReferenceChanges.Where(er => er.GetType() == entityReferenceChange.GetType()).Any(er => er.Reference == entityReferenceChange.Reference))
			{
				this.entityReferenceChanges.Add(entityReferenceChange);
			}
		}

		#endregion

		#region Object

		public override string ToString()
		{
			// Gives the object id followed by the action in parentheses, for example "<id>
			// (Update)".
			return StringHelper.FormatCurrentCulture("{0} ({1})", this.Object.Id, this.Type);
		}

		#endregion
	}
}
