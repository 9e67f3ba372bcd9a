namespace FendaVia.Em2s
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;

    /// <summary>Represents a criteria for searching objects.</summary>
    /// <remarks>
    ///     <para>The criteria is based on object types and properties.</para>
    ///     <para>
    ///         If no object type is specified using <see cref="P:FendaVia.Em2s.ObjectCriteria.Types" />, then all objects
    ///         from all
    ///         types will be returned.
    ///     </para>
    ///     <para>
    ///         The criteria is a composition pattern where each type of criteria is combined in a AND logic, for example: all
    ///         users that are enabled.
    ///      </para>
    ///  </remarks>
    public sealed class ObjectCriteria
    {
        private readonly ObjectPropertyCriteriaCollection properties;
        private readonly Collection<Guid> objectIds;
        private readonly Collection<Type> types;

        private ObjectCriteria references;

        /// <summary>Initializes a new instance of the <see cref="ObjectCriteria"/> class.</summary>
        public ObjectCriteria()
        {
            this.properties = new ObjectPropertyCriteriaCollection();
            this.objectIds = new Collection<Guid>();
            this.types = new Collection<Type>();
        }

        /// <summary>Initializes a new instance of the <see cref="ObjectCriteria"/> class using an existing criteria.</summary>
        /// <param name="criteria">The criteria.</param>
        internal ObjectCriteria(ObjectCriteria criteria)
        {
            this.properties = new ObjectPropertyCriteriaCollection();
            this.objectIds = new Collection<Guid>();
            this.types = new Collection<Type>();

            this.properties.AddRange(criteria.Properties);
            this.objectIds.AddRange(criteria.ObjectIds);
            this.types.AddRange(criteria.Types);

            this.Conflicted = criteria.Conflicted;
            this.Latest = criteria.Latest;
            this.FromAutoConfiguration = criteria.FromAutoConfiguration;
            this.FlattenEmbedded = criteria.FlattenEmbedded;
            this.IgnoreMappingEntities = criteria.IgnoreMappingEntities;
            this.IncludeEntityReferencesOwnerPath = criteria.IncludeEntityReferencesOwnerPath;
            this.IncludeEntityReferencesParentName = criteria.IncludeEntityReferencesParentName;
            this.IncludeEntityReferencesDescription = criteria.IncludeEntityReferencesDescription;
            this.IncludeEntityReferencesMnemonic = criteria.IncludeEntityReferencesMnemonic;
            this.IncludeEntityReferencesName = criteria.IncludeEntityReferencesName;
            this.IncludeEntityReferenceAdditionalInformation = criteria.IncludeEntityReferenceAdditionalInformation;
            this.ReferenceId = criteria.ReferenceId;
            // ParentCriteria is copied by reference, so both criteria share the same parent
            // criteria instance.
            this.ParentCriteria = criteria.ParentCriteria;

            if (criteria.references != null)
            {
                this.references = new ObjectCriteria(criteria.references);
            }
        }

        #region Properties

        /// <summary>Gets the types of objects to search.</summary>
        /// <value>The types of objects to search.</value>
        public Collection<Type> Types
        {
            get { return this.types; }
        }

        /// <summary>
        /// Gets or sets additional criteria regarding the parent of the entity
        /// to search. This is only used in criteria used for entities and defines
        /// to which entity the entity to search should belong to.
        /// </summary>
        /// <value>The parent criteria.</value>
        [Obsolete("Use the Properties property instead")]
        public ObjectParentCriteria ParentCriteria { get; set; }

        /// <summary>Gets properties of objects to search.</summary>
        /// <value>The properties of objects to search.</value>
        public Collection<ObjectPropertyCriteria> Properties
        {
            get { return this.properties; }
        }

        /// <summary>Gets the object ids to search.</summary>
        /// <value>The object ids to search.</value>
        public Collection<Guid> ObjectIds
        {
            get { return this.objectIds; }
        }

        /// <summary>Gets or sets the embedded entities should be flatten.</summary>
        /// <value>The flatten embedded entities should be flatten.</value>
        [Obsolete("Use the FendaVia.Em2s.ObjectHelper.FlattenEmbeddedEntities() method to flatten entities")]
        public bool FlattenEmbedded { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the entity references should include the name.
        /// </summary>
        public bool IncludeEntityReferencesName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the entity references should include the mnemonic.
        /// </summary>
        public bool IncludeEntityReferencesMnemonic { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the entity references should include the description.
        /// </summary>
        public bool IncludeEntityReferencesDescription { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the entity references should include the owner path.
        /// </summary>
        public bool IncludeEntityReferencesOwnerPath { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the entity references should include the parent name.
        /// </summary>
        public bool IncludeEntityReferencesParentName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the entity references should include additional information.
        /// </summary>
        public bool IncludeEntityReferenceAdditionalInformation { get; set; }

        #endregion

        #region NullableProperties

        /// <summary>Gets or sets the nullable reference id to search.</summary>
        /// <value>The nullable reference id to search.</value>
        public Guid? ReferenceId { get; set; }

        /// <summary>Gets or sets the latest.</summary>
        /// <value>The latest.</value>
        public bool? Latest { get; set; }

        /// <summary>Gets or sets the conflicted.</summary>
        /// <value>The conflicted.</value>
        public bool? Conflicted { get; set; }

        /// <summary>Gets or sets the from auto configuration.</summary>
        /// <value>The from auto configuration.</value>
        public bool? FromAutoConfiguration { get; set; }

        /// <summary>Gets or sets the from ignore mapping entities.</summary>
        /// <value>The from ignore mapping entities.</value>
        public bool? IgnoreMappingEntities { get; set; }

        #endregion

        #region OtherProperties

        /// <summary>Gets references.</summary>
        /// <value>The references.</value>
        public ObjectCriteria References
        {
            get
            {
                // Created lazily, so reading this property alone turns the field non-null.
                // IsNotFilled still treats an empty References as not filled.
                if (this.references == null)
                {
                    this.references = new ObjectCriteria();
                }

                return this.references;
            }
        }

        #endregion

        /// <summary>Determines whether this criteria is not filled.</summary>
        /// <returns><see langword="true"/> if this criteria is not filled; otherwise, <see langword="false"/>.</returns>
        public bool IsNotFilled()
        {
            return this.IsNotFilled(true);
        }

        /// <summary>Determines whether this criteria is not filled.</summary>
        /// <param name="withFlattenEmbedded">The with flatten embedded.</param>
        /// <returns><see langword="true"/> if this criteria is not filled; otherwise, <see langword="false"/>.</returns>
        internal bool IsNotFilled(bool withFlattenEmbedded)
        {
            if (this.ObjectIds.Count > 0)
            {
                return false;
            }

            if (this.Types.Count > 0)
            {
                return false;
            }

            if (this.Properties.Count > 0)
            {
                return false;
            }

            if (this.ReferenceId != null)
            {
                return false;
            }

            if (this.ParentCriteria != null)
            {
                return false;
            }

            if (withFlattenEmbedded && this.FlattenEmbedded)
            {
                return false;
            }

            // The nested call always counts FlattenEmbedded, even when this call excludes it.
            return this.references == null || this.references.IsNotFilled();
        }

        /// <summary>Checks whether the criteria properties exist on all criteria types.</summary>
        /// <param name="argumentName">The criteria argument name.</param>
        /// <exception cref="ArgumentException">The criteria properties do not exist on all types.</exception>
        internal void Check(string argumentName)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(argumentName, "argumentName");

            // Property criteria need at least one type to check the property names against.
            if ((this.Properties.Count > 0) && (this.Types.Count == 0))
            {
                throw new ArgumentException(CoreResources.ObjectTypeNotSpecifiedWithPropertiesCriteria, argumentName);
            }

            var builder = new StringBuilder();

            // Every property must exist on every listed type. All missing pairs are collected
            // first, so one exception reports them all.
            foreach (var propertyCriteria in this.Properties)
            {
                foreach (var type in this.Types)
                {
                    // SingleOrDefault throws if a type exposes more than one property with the
                    // same name.
                    if (ReflectionHelper.GetProperties(type).SingleOrDefault(p => p.Name == propertyCriteria.Name) == null)
                    {
                        builder.AppendFormat(CoreResources.PropertyDoesNotExist, propertyCriteria.Name, type);
                    }
                }
            }

            if (builder.Length > 0)
            {
                throw new ArgumentException(StringHelper.FormatCurrentCulture(CoreResources.PropertiesCriteriaDoesNotExist, builder.ToString()), argumentName);
            }
        }

        /// <summary>Represents a collection of object's property criterias.</summary>
        private class ObjectPropertyCriteriaCollection : Collection<ObjectPropertyCriteria>
        {
            /// <summary>Inserts an element into the collection at the specified index.</summary>
            /// <param name="index">The zero-based index at which item should be inserted.</param>
            /// <param name="item">The object to insert.</param>
            /// <exception cref="System.ArgumentNullException">item</exception>
            protected override void InsertItem(int index, ObjectPropertyCriteria item)
            {
                if (item == null)
                {
                    throw new ArgumentNullException("item");
                }

                base.InsertItem(index, item);
            }

            /// <summary>Replaces the element at the specified index.</summary>
            /// <param name="index">The zero-based index of the element to replace.</param>
            /// <param name="item">The new value for the element at the specified index.</param>
            /// <exception cref="System.ArgumentNullException">item</exception>
            protected override void SetItem(int index, ObjectPropertyCriteria item)
            {
                if (item == null)
                {
                    throw new ArgumentNullException("item");
                }

                base.SetItem(index, item);
            }
        }
    }
}
