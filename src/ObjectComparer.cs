/*
 * Compares two objects member by member and collects every mismatch as an
 * ObjectComparerDifference. Compare hands both objects to the nested ComparerVisitor. The visitor
 * walks the first object through the ObjectVisitor callbacks and, for each member it reaches,
 * reads the matching value from the second object through a stack of getter strategies. The stack
 * top follows the visitor's position: the root object is pushed before the walk, and each inner
 * object, embedded entity or collection pushes on its start callback and pops on its end callback.
 * The value tests go through the protected virtual OnCompare methods, so a subclass can change
 * what counts as equal.
 */
namespace FendaVia.Em2s
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;
    using NetTopologySuite.Geometries;

    /// <summary>
    /// Holds the options and the overridable equality rules, while the traversal lives in
    /// ComparerVisitor, which reaches the private options field and the protected comparison
    /// methods because it is nested here.
    /// </summary>
    internal class ObjectComparer
    {
        /// <summary>
        /// Read by the visitor, which consults only IgnoreEntityReferences.
        /// </summary>
        private readonly ObjectComparerOptions options;

        public ObjectComparer(ObjectComparerOptions options)
        {
            ValidationHelper.IsNotNull(options, "options");

            this.options = options;
        }

        /// <summary>
        /// Runs one full comparison, and each call builds a fresh visitor, so no traversal state
        /// carries over between comparisons.
        /// </summary>
        public ObjectComparerResults Compare(IObjectBase object1, IObjectBase object2, IObjectVisitorContext context)
        {
            ValidationHelper.IsNotNull(object1, "object1");
            ValidationHelper.IsNotNull(object2, "object2");
            ValidationHelper.IsNotNull(context, "context");

            return ComparerVisitor.Visit(this, object1, object2, context);
        }

        /// <summary>
        /// Equal only when both arrays have the same length and every byte matches at the same
        /// index; for example [1,2] against [1,3] fails at index 1, and two empty arrays are equal.
        /// </summary>
        protected virtual bool OnCompareBinaryValue(MemberInfo member, byte[] value1, byte[] value2)
        {
            ValidationHelper.IsNotNull(member, "member");
            ValidationHelper.IsNotNull(value1, "value1");
            ValidationHelper.IsNotNull(value2, "value2");

            if (value1.Length != value2.Length)
            {
                return false;
            }

            for (var itemIndex = 0; itemIndex < value1.Length; itemIndex++)
            {
                if (value1[itemIndex] != value2[itemIndex])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Enum.Equals also checks the enum type, so the same numeric value in two different enum
        /// types does not match.
        /// </summary>
        protected virtual bool OnCompareEnumValue(MemberInfo member, Enum value1, Enum value2)
        {
            ValidationHelper.IsNotNull(member, "member");

            return Equals(value1, value2);
        }

        /// <summary>
        /// The rule is chosen from the member's declared type rather than the runtime values:
        /// geometries compare with EqualsExact, double and nullable double use a relative
        /// tolerance, and everything else falls back to Equals.
        /// </summary>
        protected virtual bool OnCompareValue(MemberInfo member, object value1, object value2)
        {
            ValidationHelper.IsNotNull(member, "member");
            ValidationHelper.IsNotNull(value1, "value1");
            ValidationHelper.IsNotNull(value2, "value2");

            var valueType = ReflectionHelper.GetMemberType(member);

            if (typeof(Geometry).IsAssignableFrom(valueType))
            {
                var geometry1 = value1 as Geometry;
                var geometry2 = value2 as Geometry;

                if (value1 == null)
                {
                    return value2 == null;
                }
                else if (value2 == null)
                {
                    return false;
                }

                return geometry1.EqualsExact(geometry2);
            }
            else if (valueType == typeof(double) || valueType == typeof(double?))
            {
                var double1 = value1 as double?;
                var double2 = value2 as double?;

                // http://en.wikipedia.org/wiki/Machine_epsilon#Values_for_standard_hardware_arithmetics
                if (double1.HasValue && double2.HasValue)
                {
                    // The allowed gap scales with the larger magnitude: comparing 1000.0 with
                    // 1000.000000000005 gives a gap of about 5e-12 against a limit of 1000 * 1e-14
                    // = 1e-11, so they match; two zeros give 0 <= 0 and also match.
                    var toleranceTreshold = Math.Abs(double1.Value - double2.Value);
                    var doubleMaximum = Math.Max(Math.Abs(double1.Value), Math.Abs(double2.Value));

                    return toleranceTreshold <= doubleMaximum * 1e-14;
                }

                // If at least one side is not a boxed double, the values match only when neither
                // side is one.
                return !double1.HasValue && !double2.HasValue;
            }

            return Equals(value1, value2);
        }

        /// <summary>
        /// Only element counts are checked here; the elements themselves are compared one by one as
        /// the visitor walks the collection.
        /// </summary>
        protected virtual bool OnCompareCollection(MemberInfo member, IEnumerable collection1, IEnumerable collection2)
        {
            ValidationHelper.IsNotNull(member, "member");
            ValidationHelper.IsNotNull(collection1, "collection1");
            ValidationHelper.IsNotNull(collection2, "collection2");

            if (CollectionHelper.Count(collection1) != CollectionHelper.Count(collection2))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both references and their Ids must be non-null; the result then depends only on
        /// Id.Value, ignoring any other data the references carry.
        /// </summary>
        protected virtual bool OnCompareEntityReference(MemberInfo member, IEntityReference reference1, IEntityReference reference2)
        {
            ValidationHelper.IsNotNull(member, "member");
            ValidationHelper.IsNotNull(reference1, "reference1");
            ValidationHelper.IsNotNull(reference1.Id, "Id");
            ValidationHelper.IsNotNull(reference2, "reference2");
            ValidationHelper.IsNotNull(reference2.Id, "Id");

            if (reference1.Id.Value != reference2.Id.Value)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only Value is compared, and any other member of the two time-stamped values is ignored.
        /// </summary>
        protected virtual bool OnCompareTimeStampedValue(MemberInfo member, ITimeStampedValue timeStampedValue1, ITimeStampedValue timeStampedValue2)
        {
            ValidationHelper.IsNotNull(member, "member");
            ValidationHelper.IsNotNull(timeStampedValue1, "timeStampedValue1");
            ValidationHelper.IsNotNull(timeStampedValue2, "timeStampedValue2");

            if (Equals(timeStampedValue1.Value, timeStampedValue2.Value))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Walks object1 through the base ObjectVisitor and mirrors each step on object2. The
        /// constructor is private, so instances are created only by Visit, and each one serves a
        /// single comparison.
        /// </summary>
        private sealed class ComparerVisitor : ObjectVisitor
        {
            /// <summary>
            /// Filled in visit order by AddDifference and handed to the results at the end.
            /// </summary>
            private readonly IList<ObjectComparerDifference> differences;
            /// <summary>
            /// Stack of readers into object2, whose top matches the object or collection currently
            /// being visited in object1.
            /// </summary>
            private readonly Stack<IValueGetterStrategy> currentVisitingObject2;
            private readonly ObjectComparer comparer;

            private ComparerVisitor(ObjectComparer comparer)
            {
                ValidationHelper.IsNotNull(comparer, "comparer");

                this.comparer = comparer;
                this.differences = new List<ObjectComparerDifference>();
                this.currentVisitingObject2 = new Stack<IValueGetterStrategy>();
            }

            /// <summary>
            /// Stack.Peek throws when the stack is empty, so every callback relies on the root
            /// reader pushed in Visit and on balanced push and pop pairs.
            /// </summary>
            private IValueGetterStrategy CurrentGetterStrategy
            {
                get { return this.currentVisitingObject2.Peek(); }
            }

            public static ObjectComparerResults Visit(ObjectComparer comparer, IObjectBase object1, IObjectBase object2, IObjectVisitorContext context)
            {
                ValidationHelper.IsNotNull(comparer, "comparer");
                ValidationHelper.IsNotNull(object1, "object1");
                ValidationHelper.IsNotNull(object2, "object2");
                ValidationHelper.IsNotNull(context, "context");

                var visitor = new ComparerVisitor(comparer);
                // The root reader must be on the stack before the walk starts, because the first
                // member callback already reads from it.
                visitor.currentVisitingObject2.Push(new ObjectGetterStrategy(object2));
                visitor.Visit(object1, context);

                return new ObjectComparerResults(object1, object2, visitor.differences);
            }

            protected override void OnVisitBinaryValue(MemberInfo member, byte[] value)
            {
                this.OnVisitValue(member, value, this.comparer.OnCompareBinaryValue);
            }

            /// <summary>
            /// A count mismatch records a difference, but an element reader is still pushed so the
            /// element callbacks can walk both collections side by side.
            /// </summary>
            protected override void OnVisitCollectionStart(MemberInfo member, IEnumerable collection)
            {
                var collection2 = (IEnumerable)this.CurrentGetterStrategy.GetValue(member);

                if (!this.comparer.OnCompareCollection(member, collection, collection2))
                {
                    this.AddDifference(collection, collection2);
                }

                this.currentVisitingObject2.Push(new CollectionElementGetterStrategy(collection2));
            }

            /// <summary>
            /// Advances the object2 enumerator once per element of object1. When object2 runs out
            /// first, this returns false without recording anything here; under the default rules
            /// the count mismatch was already recorded at collection start.
            /// </summary>
            protected override bool OnVisitCollectionElement(MemberInfo member, IEnumerable collection, int index, object element)
            {
                var elementGetterStrategy = (CollectionElementGetterStrategy)this.CurrentGetterStrategy;

                if (!elementGetterStrategy.MoveNext())
                {
                    return false;
                }

                // The member is used only for validation, and the element reader returns the
                // enumerator's current item.
                var value = elementGetterStrategy.GetValue(member);

                if (!this.CheckValuesAreNotNullAndSameType(element, value))
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Drops the element reader pushed at collection start.
            /// </summary>
            protected override void OnVisitCollectionEnd(MemberInfo member, IEnumerable collection)
            {
                this.currentVisitingObject2.Pop();
            }

            protected override void OnVisitEnumValue(MemberInfo member, Enum value)
            {
                this.OnVisitValue(member, value, this.comparer.OnCompareEnumValue);
            }

            protected override void OnVisitValue(MemberInfo member, object value)
            {
                this.OnVisitValue(member, value, this.comparer.OnCompareValue);
            }

            /// <summary>
            /// With IgnoreEntityReferences set, no reference comparison happens and no difference
            /// is made. Otherwise a mismatch is recorded as the pair of Ids rather than the
            /// references themselves.
            /// </summary>
            protected override void OnVisitEntityReference(MemberInfo member, IEntityReference reference)
            {
                if (this.comparer.options.IgnoreEntityReferences)
                {
                    return;
                }

                var currentEntityReference = (IEntityReference)this.CurrentGetterStrategy.GetValue(member);

                if (!this.comparer.OnCompareEntityReference(member, reference, currentEntityReference))
                {
                    this.AddDifference(reference.Id, currentEntityReference.Id);
                }
            }

            /// <summary>
            /// Pushes a reader over the Instance of object2's matching reference, so the embedded
            /// entity's members are read from the other side's embedded entity.
            /// </summary>
            protected override void OnVisitEmbeddedEntityStart(MemberInfo member, EntityBase entity)
            {
                var currentEntityReference = (IEntityReference)this.CurrentGetterStrategy.GetValue(member);

                this.currentVisitingObject2.Push(new ObjectGetterStrategy(currentEntityReference.Instance));
            }

            /// <summary>
            /// Reuses the inner-object pop, which balances the push made in the start callback.
            /// </summary>
            protected override void OnVisitEmbeddedEntityEnd(MemberInfo member, EntityBase entity)
            {
                this.OnVisitInnerObjectEnd(member, entity);
            }

            /// <summary>
            /// Reads the matching inner object from object2 and makes it the source for the nested
            /// members until the end callback pops it.
            /// </summary>
            protected override void OnVisitInnerObjectStart(MemberInfo member, object obj)
            {
                var value = this.CurrentGetterStrategy.GetValue(member);

                this.currentVisitingObject2.Push(new ObjectGetterStrategy(value));
            }

            protected override void OnVisitInnerObjectEnd(MemberInfo member, object obj)
            {
                this.currentVisitingObject2.Pop();
            }

            /// <summary>
            /// A null on either side or a type mismatch returns false, and records a difference
            /// unless both sides are null. Entity references are then checked again on their
            /// Instance when embedded, or on their Id otherwise.
            /// </summary>
            protected override bool OnVisitMember(MemberInfo member, object value)
            {
                var currentValue = this.CurrentGetterStrategy.GetValue(member);

                if (!this.CheckValuesAreNotNullAndSameType(value, currentValue))
                {
                    return false;
                }

                if (TypeHelper.IsEntityReference(value.GetType()))
                {
                    var entityReference = (IEntityReference)value;
                    var currentEntityReference = (IEntityReference)currentValue;

                    if (entityReference.IsEmbedded)
                    {
                        if (!this.CheckValuesAreNotNullAndSameType(entityReference.Instance, currentEntityReference.Instance))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!this.CheckValuesAreNotNullAndSameType(entityReference.Id, currentEntityReference.Id))
                        {
                            return false;
                        }
                    }
                }
                else if (TypeHelper.IsTimeStamped(value.GetType()))
                {
                    // Each time-stamped property is read through GetValue with
                    // DateTimeHelper.UtcMaxValueInSeconds, and the two values read are what get
                    // compared.
                    var valueTimeStamped = ((ITimeStampedProperty)value).GetValue(DateTimeHelper.UtcMaxValueInSeconds);
                    var currentValueTimeStamped = ((ITimeStampedProperty)currentValue).GetValue(DateTimeHelper.UtcMaxValueInSeconds);

                    if (!this.CheckValuesAreNotNullAndSameType(valueTimeStamped, currentValueTimeStamped))
                    {
                        return false;
                    }

                    if (!this.comparer.OnCompareTimeStampedValue(member, valueTimeStamped, currentValueTimeStamped))
                    {
                        this.AddDifference(valueTimeStamped.Value, currentValueTimeStamped.Value);
                    }

                    // This branch always returns false because it has handled the time-stamped
                    // member completely, whether or not a difference was added.
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Geometry types are excluded, so they are matched by exact runtime type instead of by
            /// element type.
            /// </summary>
            private static bool IsCompatibleCollection(Type type)
            {
                return TypeHelper.IsCollection(type) && !typeof(Geometry).IsAssignableFrom(type);
            }

            /// <summary>
            /// value1 comes from object1, and the object2 value is read and cast to T.
            /// compareMethod is one of the comparer's virtual OnCompare methods, so any overrides
            /// apply.
            /// </summary>
            private void OnVisitValue<T>(MemberInfo member, T value1, Func<MemberInfo, T, T, bool> compareMethod)
            {
                var value = (T)this.CurrentGetterStrategy.GetValue(member);

                if (!compareMethod(member, value1, value))
                {
                    this.AddDifference(value1, value);
                }
            }

            /// <summary>
            /// Both null returns false with no difference, since there is nothing further to
            /// compare, while one null returns false and records a difference. Two collections need
            /// only matching element types, so a List&lt;int&gt; and an int[] pass. Any other pair
            /// must share the exact runtime type.
            /// </summary>
            private bool CheckValuesAreNotNullAndSameType(object value1, object value2)
            {
                if (value1 == null)
                {
                    if (value2 == null)
                    {
                        return false;
                    }
                    else
                    {
                        this.AddDifference(value1, value2);
                        return false;
                    }
                }
                else if (value2 == null)
                {
                    this.AddDifference(value1, value2);
                    return false;
                }

                var type1 = value1.GetType();
                var type2 = value2.GetType();

                if (IsCompatibleCollection(type1) && IsCompatibleCollection(type2))
                {
                    if (CollectionHelper.GetElementType(type1) != CollectionHelper.GetElementType(type2))
                    {
                        this.AddDifference(value1, value2);
                        return false;
                    }
                }
                else
                {
                    if (type1 != type2)
                    {
                        this.AddDifference(value1, value2);
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Captures the base visitor's CurrentPath at the moment of the call, so the difference
            /// points at the member or element being visited.
            /// </summary>
            private void AddDifference(object value1, object value2)
            {
                this.differences.Add(new ObjectComparerDifference(this.CurrentPath, value1, value2));
            }

            /// <summary>
            /// Wraps one enumerator over an object2 collection, and MoveNext must succeed before
            /// GetValue, as with any IEnumerator.
            /// </summary>
            private class CollectionElementGetterStrategy : IValueGetterStrategy
            {
                private readonly IEnumerator enumerator;

                public CollectionElementGetterStrategy(IEnumerable collection)
                {
                    ValidationHelper.IsNotNull(collection, "collection");

                    this.enumerator = collection.GetEnumerator();
                }

                public bool MoveNext()
                {
                    return this.enumerator.MoveNext();
                }

                public object GetValue(MemberInfo member)
                {
                    ValidationHelper.IsNotNull(member, "member");

                    return this.enumerator.Current;
                }
            }

            /// <summary>
            /// Reads members from one fixed object2 instance through ObjectHelper.GetValue.
            /// </summary>
            private class ObjectGetterStrategy : IValueGetterStrategy
            {
                private readonly object @object;

                public ObjectGetterStrategy(object @object)
                {
                    ValidationHelper.IsNotNull(@object, "object");

                    this.@object = @object;
                }

                public object GetValue(MemberInfo member)
                {
                    ValidationHelper.IsNotNull(member, "member");

                    return ObjectHelper.GetValue(this.@object, member);
                }
            }

            private interface IValueGetterStrategy
            {
                object GetValue(MemberInfo member);
            }
        }
    }
}
