using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace FendaVia.Em2s
{
    /// <summary>
    /// List of the entities that overlap on a duplicated entity.
    /// </summary>
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    public sealed class DuplicatedEntities
    {
        #region Fields

        /// <summary>
        /// Only the list is serialized. The read-only wrapper is rebuilt on demand, since the
        /// serializer does not run the constructor.
        /// </summary>
        [DataMember(Name = "Entities")]
        private readonly IList<EntityBase> entities;

        /// <summary>
        /// Not a data member, so it is null after deserialization until Entities is first read.
        /// </summary>
        private ReadOnlyCollection<EntityBase> entitiesCollection;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DuplicatedEntities"/> class.
        /// </summary>
        /// <param name="entities">The entities with mnemonic overlapping.</param>
        /// <exception cref="System.ArgumentNullException">entities</exception>
        /// <exception cref="System.ArgumentException">entities</exception>
        public DuplicatedEntities(IReadOnlyList<EntityBase> entities)
        {
            ValidationHelper.AllItemsAreNotNull(entities, nameof(entities));
            // At least one entity is required. An empty list is rejected with ArgumentException.
            ContractReboot.Requires<ArgumentException>(entities.Count >= 1);

            // The input is copied, so later changes to the caller's list are not reflected here.
            this.entities = entities.ToList();
            entitiesCollection = new ReadOnlyCollection<EntityBase>(this.entities);
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the entities.
        /// </summary>
        /// <value>
        /// The entities.
        /// </value>
        public ReadOnlyCollection<EntityBase> Entities
        {
            get
            {
                // Recreates the wrapper for instances restored by the serializer, where the
                // constructor never assigned it.
                if (entitiesCollection == null)
                {
                    entitiesCollection = new ReadOnlyCollection<EntityBase>(entities);
                }
                return entitiesCollection;
            }
        }

        #endregion
    }
}
