using System.Reflection;
using System.Runtime.Serialization;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents <see cref="TimeSeriesBase"/> extensions.
    /// </summary>
    public static class TimeSeriesExtensions
    {
        /// <summary>
        /// Checks if the specified validator has a replacement function.
        /// </summary>
        /// <typeparam name="TValue">Represents the validator value type.</typeparam>
        /// <param name="validator">Represents the validator.</param>
        /// <returns>Returns <c>true</c> if the has a replacement function.</returns>
        public static bool HasReplacementFunction<TValue>(this ValidatorBase<TValue> validator)
        {
            // A null validator yields false rather than throwing.
            return validator != null && validator.ReplacementFunction != null;
        }

        /// <summary>
        /// Gets the embedded time series in the specified entity.
        /// </summary>
        /// <param name="entity">Represents a <see cref="EntityBase"/> object.</param>
        /// <returns>Returns the embedded time series.</returns>
        public static IReadOnlyCollection<EntityTimeSeries> GetEmbeddedTimeSeries(this EntityBase entity)
        {
            ValidationHelper.IsNotNull(entity, nameof(entity));

            return EntityTimeSeriesVisitor.GetEmbeddedTimeSeries(entity);
        }

        /// <summary>
        /// Gets the external time series in the specified entity and entity store.
        /// </summary>
        /// <param name="entity">Represents a <see cref="EntityBase"/> object.</param>
        /// <param name="entityStore">The entity store that contains instances of <see cref="ScalarTimeSeries"/>.</param>
        /// <returns>Returns the entity time series.</returns>
        public static IEnumerable<ScalarTimeSeries> GetExternalTimeSeries(this EntityBase entity, IEntityStore entityStore)
        {
            // Only series whose Parent is this exact entity instance are returned; embedded series
            // are not included. The result is lazy and re-reads the store each time it is
            // enumerated.
            return entityStore.Entities.OfType<ScalarTimeSeries>().Where(timeSeries => timeSeries.Parent == entity);
        }

        /// <summary>
        /// Provides an implementation of a object visitor for finding time series in an entity - including inner objects that are also entities.
        /// </summary>
        private sealed class EntityTimeSeriesVisitor : ObjectVisitor
        {
            /// <summary>
            /// The entity that owns this visitor.
            /// </summary>
            private readonly EntityBase owner;

            /// <summary>
            /// The entities list.
            /// </summary>
            private readonly List<EntityTimeSeries> entitiesTimeSeries;

            /// <summary>
            /// The current object.
            /// </summary>
            private readonly Stack<object> currentObject;

            /// <summary>
            /// Creates a new instance of the <see cref="EntityTimeSeriesVisitor"/> class.
            /// </summary>
            /// <param name="owner">Represents the owner, needed to relate embedded time series to the intance that contains this visitor.</param>
            private EntityTimeSeriesVisitor(EntityBase owner)
            {
                ValidationHelper.IsNotNull(owner, nameof(owner));

                this.owner = owner;
                this.entitiesTimeSeries = new List<EntityTimeSeries>();
                this.currentObject = new Stack<object>();

                // The owner sits at the bottom of the stack so Peek always has an object, even for
                // members of the root entity.
                this.currentObject.Push(owner);
            }

            /// <summary>
            /// Gets the embedded time series of the specified entity.
            /// </summary>
            /// <param name="entity">The entity to be inspected.</param>
            /// <returns>Returns the embedded time series instances enclosed by the entity.</returns>
            public static IReadOnlyCollection<EntityTimeSeries> GetEmbeddedTimeSeries(EntityBase entity)
            {
                ValidationHelper.IsNotNull(entity, nameof(entity));

                EntityTimeSeriesVisitor entityVisitor = new EntityTimeSeriesVisitor(entity);

                entityVisitor.Visit(entity, DataMemberObjectVisitorContext.Instance);

                return entityVisitor.entitiesTimeSeries;
            }

            /// <summary>
            /// Invoked when an inner object is visited, just before the visit of the first member.
            /// </summary>
            /// <param name="member">The member of the <see cref="System.Type"/> that owns this object, or <b>null</b> if the object is a root, element in array or <see cref="IEnumerable"/>.</param>
            /// <param name="obj">The inner object that is being visited.</param>
            protected override void OnVisitInnerObjectStart(MemberInfo member, object obj)
            {
                // Pushing and popping in step keeps the top of the stack equal to the object whose
                // members are being visited.
                this.currentObject.Push(obj);
            }

            /// <summary>
            /// Invoked when an inner object is visited, after the visit of the last member.
            /// </summary>
            /// <param name="member">The member of the <see cref="System.Type"/> that owns this object, or <b>null</b> if the object is a root, element in array or <see cref="IEnumerable"/>.</param>
            /// <param name="obj">The inner object that is being visited.</param>
            protected override void OnVisitInnerObjectEnd(MemberInfo member, object obj)
            {
                this.currentObject.Pop();
            }

            /// <summary>
            /// Invoked when a inner entity is visited, before the visit of the first member.
            /// </summary>
            /// <param name="member">The member of the <see cref="Type"/> that owns this object, or <b>null</b> if the object is a root, element in array or <see cref="IEnumerable"/>.</param>
            /// <param name="entity">The object entity that is being visited.</param>
            protected override void OnVisitEmbeddedEntityStart(MemberInfo member, EntityBase entity)
            {
                // Embedded entities share the same stack so members inside them resolve against
                // the embedded entity type.
                this.OnVisitInnerObjectStart(member, entity);
            }

            /// <summary>
            /// Invoked when a inner entity is visited, after the visit of the last member.
            /// </summary>
            /// <param name="member">Represents the member info that contains the specified entity.</param>
            /// <param name="entity">Represents the entity.</param>
            protected override void OnVisitEmbeddedEntityEnd(MemberInfo member, EntityBase entity)
            {
                this.OnVisitInnerObjectEnd(member, entity);
            }

            /// <summary>
            /// Chekcs if the specified member and type is a <see cref="TimeSeriesBase"/> type.
            /// If it is it populates the internal list.
            /// </summary>
            /// <param name="member">Represents the member infor to check.</param>
            /// <param name="value">Represents the value to check.</param>
            /// <returns>Returns the result of the base member visit.</returns>
            protected override bool OnVisitMember(MemberInfo member, object value)
            {
                PropertyInfo property = member as PropertyInfo;

                if (property != null)
                {
                    IEntityReference entityReference = value as IEntityReference;

                    if (entityReference != null
                        && entityReference.IsEmbedded
                        && typeof(TimeSeriesBase).IsAssignableFrom(entityReference.Type))
                    {
                        // The data member name from the attribute is used to find the matching
                        // property on the containing object; a missing attribute makes the next
                        // line throw.
                        DataMemberAttribute dataMember = AttributesCache.Get<DataMemberAttribute>(member, true);

                        // SingleOrDefault throws when more than one property has that name, and
                        // returns null when none matches.
                        PropertyInfo entityReferenceProperty = ReflectionHelper.GetProperties(this.currentObject.Peek().GetType()).SingleOrDefault(p => p.Name == dataMember.Name);

                        if (entityReferenceProperty == null)
                        {
                            throw new InvalidOperationException(StringHelper.FormatCurrentUICulture(TimeSeriesResources.NoAttachedEntityReferenceDataMemberPropertyFound, property.Name, dataMember.Name));
                        }

                        MemberPath currentPath = this.CurrentPath;

                        // Update the path, so that the last member next time, is the property info with the encoded data member name.

                        ElementPath[] pathElements = currentPath.ToArray();

                        // The last element is replaced so the stored path ends at the property
                        // found by data member name instead of the visited member.
                        pathElements[pathElements.Length - 1] = new MemberElementPath(entityReferenceProperty);

                        EntityTimeSeries entityTimeSeries = new EntityTimeSeries(
                            entityReference,
                            this.owner,
                            new MemberPath(pathElements, currentPath.Type),
                            entityReferenceProperty);

                        this.entitiesTimeSeries.Add(entityTimeSeries);
                    }
                }

                // The base visit still runs, so visiting continues into the member value after it
                // is recorded.
                return base.OnVisitMember(member, value);
            }
        }
    }
}
