using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;
using System.Linq;

namespace FendaVia.Em2s;

/// <summary>
/// Represents properties values for a <see cref="UniqueConstraint" />.
/// </summary>
/// <seealso cref="UniqueConstraint" />
[Obsolete("Use the validation EntityBase.OnValidateVersionContext() or IConfigurationVersionValidator features instead.")]
internal sealed class UniqueConstraintValues
{
    private readonly UniqueConstraint constraint;
    private readonly ReadOnlyCollection<PropertyValue> values;
    private int? hashCode;

    /// <summary>
    /// Initializes a new instance of the <see cref="UniqueConstraintValues" /> class.
    /// </summary>
    /// <param name="constraint">The object.</param>
    /// <param name="values">The values.</param>
    /// <exception cref="ArgumentNullException"><paramref name="constraint" /> is null.- or -<paramref name="values" /> is null or an item is null.</exception>
    /// <exception cref="ArgumentException">Values count is different than constraint properties count.- or -Some value are not corresponding to constraint.</exception>
    [Obsolete("Use the validation EntityBase.OnValidateVersionContext() or IConfigurationVersionValidator features instead.")]
    public UniqueConstraintValues(UniqueConstraint constraint, IList<PropertyValue> values)
    {
        ValidationHelper.IsNotNull(constraint, nameof(constraint));
        ValidationHelper.AllItemsAreNotNull(values, nameof(values));
        ContractReboot.Requires<ArgumentException>(constraint.Properties.Count == values.Count, null);
        // Each value must match the constraint's property at the same index. The index-based
        // comparison in Equals relies on this.
        ContractReboot.Requires<ArgumentException>(ContractReboot.ForAll(0, constraint.Properties.Count, i => constraint.Properties[i] == values[i].Property), null);

        this.constraint = constraint;
        // The collection is a read-only wrapper around the caller's list, not a copy. Changes made
        // through the original list still show up here.
        this.values = new ReadOnlyCollection<PropertyValue>(values);
    }

    /// <summary>
    /// Gets the unique constraint.
    /// </summary>
    /// <value>The unique constraint.</value>
    [Obsolete("Use the validation EntityBase.OnValidateVersionContext() or IConfigurationVersionValidator features instead.")]
    public UniqueConstraint Constraint
    {
        get { return constraint; }
    }

    /// <summary>
    /// Gets the values.
    /// </summary>
    /// <value>The values.</value>
    [Obsolete("Use the validation EntityBase.OnValidateVersionContext() or IConfigurationVersionValidator features instead.")]
    public ReadOnlyCollection<PropertyValue> Values
    {
        get { return values; }
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns><b>true</b> if the specified object is equal to the current object. Otherwise <b>false</b>.</returns>
    public override bool Equals(object obj)
    {
        var constraintValues = obj as UniqueConstraintValues;

        // This calls the typed overload, which throws on null. The null check before it makes
        // Equals(object) return false for null instead.
        return constraintValues != null && Equals(constraintValues);
    }

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <param name="uniqueConstraintValues">A unique constraint values object to compare with this object.</param>
    /// <returns><b>true</b> if the current object is equal to the <paramref name="uniqueConstraintValues" /> parameter. Otherwise <b>false</b>.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="uniqueConstraintValues" /> is null.</exception>
    [Obsolete("Use the validation EntityBase.OnValidateVersionContext() or IConfigurationVersionValidator features instead.")]
    public bool Equals(UniqueConstraintValues uniqueConstraintValues)
    {
        ValidationHelper.IsNotNull(uniqueConstraintValues, nameof(uniqueConstraintValues));

        // Both the name and the object type must match, so identical values under different
        // constraints do not compare as equal.
        if (constraint.Name != uniqueConstraintValues.constraint.Name)
        {
            return false;
        }

        if (constraint.ObjectType != uniqueConstraintValues.constraint.ObjectType)
        {
            return false;
        }

        // The loop runs over this instance's count. Two instances with the same constraint have
        // the same count, because the constructor enforces the constraint's property count.
        for (var i = 0; i < values.Count; i++)
        {
            // The static object.Equals is used, so two null property values count as equal and
            // boxed values are compared by value.
            if (!Equals(values[i].Value, uniqueConstraintValues.values[i].Value))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Serves as a hash function for a particular type.
    /// </summary>
    /// <returns>A hash code for the current <see cref="T:System.Object" />.</returns>
    public override int GetHashCode()
    {
        if (!hashCode.HasValue)
        {
            // Values are hashed through ToString. Equal values must therefore produce equal
            // strings for Equals and GetHashCode to stay consistent.
            hashCode = StringHelper.ComputeHashCode(values.Select(v => v.ToString()).ToArray()) ^
                        constraint.Name.GetHashCode() ^ constraint.ObjectType.GetHashCode();
        }

        return hashCode.Value;
    }
}
