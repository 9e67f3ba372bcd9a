using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Reflection;

namespace FendaVia.Em2s;

/// <summary>
/// Provides methods to manage object unique constraints.
/// </summary>
[Obsolete("Use the validation EntityBase.OnValidateVersionContext() or IConfigurationVersionValidator features instead.")]
static class UniqueConstraintHelper
{
    /// <summary>
    /// The cache is keyed by the exact runtime type, so each derived type holds its own list,
    /// including copies of the inherited constraints. Writers and readers take a lock on this
    /// dictionary, including the first lookup in GetUniqueConstraints.
    /// </summary>
    private static readonly IDictionary<Type, ICollection<UniqueConstraint>> uniqueConstraints =
        new Dictionary<Type, ICollection<UniqueConstraint>>();

#pragma warning restore 618

    /// <summary>
    /// Checks unique constraints on the specified object.
    /// </summary>
    /// <param name="object">The object to check.</param>
    /// <exception cref="InvalidUniqueConstraintException">The unique constraints are not valid.</exception>
    public static void CheckUniqueConstraints(IObjectBase @object)
    {
        // The result is discarded. The call only builds and caches the constraints, so any
        // InvalidUniqueConstraintException for a badly declared type is raised here.
        GetUniqueConstraints(@object.GetType());
    }

    /// <summary>
    /// Gets the unique constraints for the specified type.
    /// </summary>
    /// <param name="objectType">Type of the object.</param>
    /// <returns>The unique constraints.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="objectType" /> is null.</exception>
    /// <exception cref="InvalidUniqueConstraintException">The unique constraints are not valid.</exception>
    public static UniqueConstraint[] GetUniqueConstraints(Type objectType)
    {
        ValidationHelper.IsNotNull(objectType, nameof(objectType));

        // The first read is taken under the lock, and the second lookup inside the lock keeps
        // two threads from both building and adding the same type, which would make
        // Dictionary.Add throw.
        ICollection<UniqueConstraint> constraints;
        bool cached;
        lock (UniqueConstraintHelper.uniqueConstraints)
        {
            cached = UniqueConstraintHelper.uniqueConstraints.TryGetValue(objectType, out constraints);
        }

        if (!cached)
        {
            lock (UniqueConstraintHelper.uniqueConstraints)
            {
                if (!UniqueConstraintHelper.uniqueConstraints.TryGetValue(objectType, out constraints))
                {
                    // Only attributes declared on this exact type are read. Base-type constraints
                    // are merged in further down, by recursion.
                    UniqueConstraintAttribute[] attributes = AttributesCache.GetAll<UniqueConstraintAttribute>(objectType, false);
                    constraints = new List<UniqueConstraint>(attributes.Length);

                    foreach (UniqueConstraintAttribute attribute in attributes)
                    {
                        // An unnamed constraint could not be looked up or removed by name later,
                        // so it is rejected while the cache is being built.
                        if (string.IsNullOrEmpty(attribute.Name))
                        {
                            throw new InvalidUniqueConstraintException(
                                StringHelper.FormatCurrentCulture(CoreResources.NoNameHasBeenSpecifiedForUniqueConstraint,
                                                                    objectType));
                        }

                        // Names must be unique within the attributes of one type. Inherited
                        // constraints are added after this check and are not compared against it.
                        if (constraints.Any(uniqueConstraint => uniqueConstraint.Name == attribute.Name))
                        {
                            throw new InvalidUniqueConstraintException(
                                StringHelper.FormatCurrentCulture(CoreResources.UniqueConstraintAlreadyDefinied, attribute.Name,
                                                                    objectType));
                        }

                        // An unknown property name throws here, which leaves the type uncached, so
                        // the next call tries again and fails in the same way.
                        IReadOnlyList<PropertyInfo> properties = GetProperties(objectType, attribute.Name,
                                                                                attribute.Properties);
                        constraints.Add(new UniqueConstraint(objectType, attribute.Name, properties));
                    }

                    // Inherits unique constraints from base object type.
                    if (objectType.BaseType != typeof(object))
                    {
                        // The call is recursive and runs while the lock is held. C# locks are
                        // re-entrant, so the nested call on the same thread does not deadlock. The
                        // recursion stops at types that derive directly from object.
                        foreach (UniqueConstraint constraint in GetUniqueConstraints(objectType.BaseType))
                        {
                            // The inherited constraint is re-wrapped with the derived type as its
                            // ObjectType, so the values check in GetUniqueConstraintValues accepts
                            // instances of the derived type.
                            constraints.Add(new UniqueConstraint(objectType, constraint));
                        }
                    }

                    // The list is sorted by name so that the constraint order, and with it the
                    // order of values in an entity key, is the same for every call on the same
                    // type.
                    constraints = constraints.OrderBy(uniqueConstraint => uniqueConstraint.Name).ToList();

                    // The type is added to the cache only after every check has passed, so a type
                    // that fails validation is never cached.
                    UniqueConstraintHelper.uniqueConstraints.Add(objectType, constraints);
                }
            }
        }

        /* Because a reader can modify the returned unique constraint (IsActive) a new array is returned. */
        return constraints.ToArray();
    }

    /// <summary>
    /// Gets the values for the unique constraints of specified object.
    /// </summary>
    /// <param name="object">The object.</param>
    /// <returns>The values for the unique constraints of the specified object.</returns>
    public static IReadOnlyList<UniqueConstraintValues> GetUniqueConstraintsValues(IObjectBase @object)
    {
        ValidationHelper.IsNotNull(@object, nameof(@object));

        // The runtime type is used, so constraints inherited from base types are included.
        UniqueConstraint[] constraints = GetUniqueConstraints(@object.GetType());
        var values = new UniqueConstraintValues[constraints.Length];
        for (var i = 0; i < constraints.Length; i++)
        {
            values[i] = new UniqueConstraintValues(constraints[i], GetUniqueConstraintValues(@object, constraints[i]));
        }

        return values;
    }

    /// <summary>
    /// Gets the values for the specified unique constraint.
    /// </summary>
    /// <param name="object">The object.</param>
    /// <param name="uniqueConstraint">The unique constraint.</param>
    /// <returns>The values for the specified unique constraint.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="object" /> or <paramref name="uniqueConstraint" /> is null.</exception>
    /// <exception cref="ArgumentException">The <paramref name="uniqueConstraint" /> does not apply to the specifed object.</exception>
    public static PropertyValue[] GetUniqueConstraintValues(IObjectBase @object,
                                                            UniqueConstraint uniqueConstraint)
    {
        ValidationHelper.IsNotNull(@object, nameof(@object));
        ValidationHelper.IsNotNull(uniqueConstraint, nameof(uniqueConstraint));
#pragma warning disable 618
        // The constraint may belong to a base type of the object. IsAssignableFrom accepts the
        // object's own type or any type derived from it.
        ContractReboot.Requires<ArgumentException>(uniqueConstraint.ObjectType.IsAssignableFrom(@object.GetType()), null);
#pragma warning restore 618

        var values = new PropertyValue[uniqueConstraint.Properties.Count];
        for (var i = 0; i < uniqueConstraint.Properties.Count; i++)
        {
#pragma warning disable 618
            // The values are read through reflection on the object as it is now. The result is a
            // snapshot, so later changes to the object are not reflected in it.
            values[i] = new PropertyValue(uniqueConstraint.Properties[i],
#pragma warning restore 618
                                            uniqueConstraint.Properties[i].GetValue(@object, null));
        }

        return values;
    }

    /// <summary>
    /// Gets the specified unique constraint.
    /// </summary>
    /// <param name="objectType">Type of the object.</param>
    /// <param name="name">The name.</param>
    /// <returns>The unique constraint.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="objectType" /> or <paramref name="name" /> is null.</exception>
    /// <exception cref="ArgumentException"><paramref name="objectType" /> is not an <see cref="IObjectBase" />.</exception>
    /// <exception cref="InvalidUniqueConstraintException">No unique constraints of the specified <paramref name="name" /> exists.</exception>
    public static UniqueConstraint GetUniqueConstraint(Type objectType, string name)
    {
        ValidationHelper.IsNotNull(objectType, nameof(objectType));
        ValidationHelper.IsTrue<ArgumentException>(typeof(IObjectBase).IsAssignableFrom(objectType), nameof(objectType));
        ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));

        // SingleOrDefault cannot find two matches, because names are unique per type in the cached
        // list.
        UniqueConstraint uniqueConstraint =
            GetUniqueConstraints(objectType).Where(uc => uc.Name == name).SingleOrDefault();
        if (uniqueConstraint == null)
        {
            throw new InvalidUniqueConstraintException(
                StringHelper.FormatCurrentCulture(CoreResources.UniqueConstraintDoesNotExists, name, objectType));
        }

        return uniqueConstraint;
    }

    /// <summary>
    /// Adds a unique constraint with properties are specified by name.
    /// </summary>
    /// <param name="objectType">Type of the object.</param>
    /// <param name="name">The name of unique constraint.</param>
    /// <param name="propertyNames">The name of properties.</param>
    /// <returns>The added unique constraint.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="objectType" />, <paramref name="name" /> or <paramref name="propertyNames" /> is null.</exception>
    /// <exception cref="ArgumentException"><paramref name="name" /> is empty.- or -One or more listed properties could not be found.</exception>
    /// <exception cref="InvalidUniqueConstraintException">A unique constraint is already defined with the same name on specified <paramref name="objectType" />.</exception>
    public static UniqueConstraint Add(Type objectType, string name, IReadOnlyList<string> propertyNames)
    {
        ValidationHelper.IsNotNull(objectType, nameof(objectType));
        ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));
        ValidationHelper.AllItemsAreNotNull(propertyNames, nameof(propertyNames));

        lock (UniqueConstraintHelper.uniqueConstraints)
        {
            // This makes sure the cached list exists before it is indexed below. It re-enters the
            // same lock, which the current thread already holds.
            GetUniqueConstraints(objectType);

            // This is the cached list itself, so the constraint added below is seen by later
            // calls. Derived types that were already cached do not pick up the new constraint.
            ICollection<UniqueConstraint> constraints = UniqueConstraintHelper.uniqueConstraints[objectType];

            if (constraints.Any(uc => uc.Name == name))
            {
                throw new InvalidUniqueConstraintException(
                    StringHelper.FormatCurrentCulture(CoreResources.UniqueConstraintAlreadyDefinied, name,
                                                        objectType));
            }

            IReadOnlyList<PropertyInfo> properties = GetProperties(objectType, name, propertyNames);
            var uniqueConstraint = new UniqueConstraint(objectType, name, properties);
            // The list was sorted when it was built, but this appended constraint is not placed in
            // that order.
            constraints.Add(uniqueConstraint);

            return uniqueConstraint;
        }
    }

    /// <summary>
    /// Removes the unique constraints.
    /// </summary>
    /// <param name="uniqueConstraint">The unique constraint.</param>
    /// <exception cref="ArgumentNullException"><paramref name="uniqueConstraint" /> is null.</exception>
    /// <exception cref="InvalidOperationException">The unique constraint has already been removed.</exception>
    public static void Remove(UniqueConstraint uniqueConstraint)
    {
        ValidationHelper.IsNotNull(uniqueConstraint, nameof(uniqueConstraint));

        lock (UniqueConstraintHelper.uniqueConstraints)
        {
            // Every cached type list that holds a constraint with the same declaring type and name
            // is gathered, so an inherited copy is removed from each derived type as well.
            ICollection<UniqueConstraint>[] constraintsCollection =
                UniqueConstraintHelper.uniqueConstraints
                    .Values
                    .Where(collection =>
                            collection.Any(uc => uc.DeclaringObjectType == uniqueConstraint.DeclaringObjectType &&
                                                    uc.Name == uniqueConstraint.Name)).ToArray();

            // If no list holds the constraint, it was removed before or was never cached, and the
            // call fails instead of doing nothing.
            if (constraintsCollection.Length == 0)
            {
                throw new InvalidOperationException(
                    StringHelper.FormatCurrentCulture(CoreResources.UniqueConstraintHasAlreadyBeenRemoved,
                                                        uniqueConstraint.Name, uniqueConstraint.ObjectType));
            }

            foreach (ICollection<UniqueConstraint> constraints in constraintsCollection)
            {
                // The match here is by name only. That is enough inside one type's list, because
                // names are unique within it.
                UniqueConstraint found = constraints.SingleOrDefault(uc => uc.Name == uniqueConstraint.Name);
                if (found != null)
                {
                    constraints.Remove(found);
                }
            }
        }
    }

    /// <summary>
    /// Each name is resolved with Type.GetProperty, which finds public instance or static
    /// properties, including inherited ones. If a name is ambiguous, GetProperty throws
    /// AmbiguousMatchException.
    /// </summary>
    private static IReadOnlyList<PropertyInfo> GetProperties(Type objectType, string name,
                                                                IReadOnlyList<string> propertyNames)
    {
        // An empty list of names gives a constraint with no properties, and it is accepted.
        var properties = new PropertyInfo[propertyNames.Count];

        for (var i = 0; i < properties.Length; i++)
        {
            properties[i] = objectType.GetProperty(propertyNames[i]);
            if (properties[i] == null)
            {
                throw new InvalidUniqueConstraintException(
                    StringHelper.FormatCurrentCulture(CoreResources.UniqueConstraintPropertyDoesNotExists,
                                                        propertyNames[i], name, objectType));
            }
        }

        return properties;
    }
}
