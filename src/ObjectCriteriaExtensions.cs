namespace FendaVia.Em2s
{
    using System;

    /// <summary>Provides extension methods for <see cref="ObjectCriteria"/>.</summary>
    public static class ObjectCriteriaExtensions
    {
        /// <summary>The parent property defined inside EntityBase class for polymorphic entities.</summary>
        private const string ParentProperty = "ParentReference";

        /// <summary>The owner entity property defined inside ObjectBase class.</summary>
        private const string OwnerEntityProperty = "OwnerEntityReference";

        /// <summary>
        /// Specifies the criteria will search parent-level objects only, that is objects which have no parent object.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        /// <returns>Returns the specified criteria.</returns>
        public static ObjectCriteria WithNoParent(this ObjectCriteria criteria)
        {
            // A null value on the parent reference matches objects that have no parent.
            criteria.Properties.Add(new ObjectPropertyCriteria(ParentProperty, (object)null) { IsEntityReference = true });

            return criteria;
        }

        /// <summary>
        /// Specifies the criteria will search child-level objects only, that is objects which belong to the specified parent object.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        /// <param name="parentId">The parent identifier.</param>
        /// <returns>Returns the specified criteria.</returns>
        public static ObjectCriteria WithParent(this ObjectCriteria criteria, Guid? parentId)
        {
            // A null parentId adds the same null match as WithNoParent.
            criteria.Properties.Add(new ObjectPropertyCriteria(ParentProperty, parentId) { IsEntityReference = true });

            return criteria;
        }

        /// <summary>
        /// Specifies the criteria will search objects belonging to an entity.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        /// <param name="entityId">The entity identifier.</param>
        /// <returns>Returns the specified criteria.</returns>
        public static ObjectCriteria WithOwnerEntity(this ObjectCriteria criteria, Guid? entityId)
        {
            // A null entityId adds a criterion that matches a null owner entity reference.
            criteria.Properties.Add(new ObjectPropertyCriteria(OwnerEntityProperty, entityId) { IsEntityReference = true });

            return criteria;
        }
    }
}
