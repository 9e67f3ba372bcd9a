using System;
using System.Collections.Generic;

namespace FendaVia.Em2s;

#pragma warning disable 618

/// <summary>
/// Represents an entity key based on object unique constraints.
/// </summary>
[Obsolete("Use the validation EntityBase.OnValidateVersionContext() or IConfigurationVersionValidator features instead.")]
internal sealed class UniqueConstraintsEntityKey : IEntityKey
{
    private readonly IReadOnlyList<UniqueConstraintValues> values;
    private int? hashCode;

    /// <summary>
    /// Initializes a new instance of the <see cref="UniqueConstraintsEntityKey" /> class.
    /// </summary>
    /// <param name="values">The values.</param>
    /// <exception cref="ArgumentNullException"><paramref name="values" /> is null or one of the items is null.</exception>
    /// <exception cref="ArgumentException"><paramref name="values" /> count is 0.</exception>
    [Obsolete("Use the validation EntityBase.OnValidateVersionContext() or IConfigurationVersionValidator features instead.")]
    public UniqueConstraintsEntityKey(IReadOnlyList<UniqueConstraintValues> values)
    {
        ValidationHelper.AllItemsAreNotNull(values, nameof(values));
        // At least one value is required, because GetHashCode starts from values[0].
        ValidationHelper.IsGreaterThan(values.Count, 0, null);

        this.values = values;
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns><b>true</b> if the specified object is equal to the current object. Otherwise <b>false</b>.</returns>
    public override bool Equals(object obj)
    {
        var uniqueConstraintsEntityKey = obj as UniqueConstraintsEntityKey;
        if (uniqueConstraintsEntityKey == null)
        {
            return false;
        }

        // Keys with different numbers of constraints are never equal. Otherwise the values are
        // compared by position, which depends on the name-ordered constraint list.
        if (values.Count != uniqueConstraintsEntityKey.values.Count)
        {
            return false;
        }

        for (var i = 0; i < values.Count; i++)
        {
            if (!values[i].Equals(uniqueConstraintsEntityKey.values[i]))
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
            // The hash combines the per-constraint hashes with XOR, so it does not depend on
            // order. For example, h1 ^ h2 equals h2 ^ h1, and two equal constraint hashes cancel
            // each other out.
            int hashCodeValue = values[0].GetHashCode();
            for (var i = 1; i < values.Count; i++)
            {
                hashCodeValue ^= values[i].GetHashCode();
            }

            // The hash is cached on first use. This is only valid while the wrapped values stay
            // the same.
            hashCode = hashCodeValue;
        }

        return hashCode.Value;
    }
}
