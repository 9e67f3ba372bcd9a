namespace FendaVia.Em2s;

using FendaVia.Em2s.Entities.Extensibility;

/// <summary>
/// Provides extension methods that simplify working with <see cref="EntityBase.AttachedProperties" />.
/// </summary>
public static class AttachedPropertyExtensions
{
    /// <summary>
    /// Gets an attached property of specified type.
    /// </summary>
    /// <typeparam name="TAttachedProperty">Type of attached property.</typeparam>
    /// <param name="entity">The entity.</param>
    /// <returns>Value of attached property.</returns>
    /// <exception cref="AttachedPropertyNotFound{TAttachedProperty}">Throw if the property was not found.</exception>
    public static TAttachedProperty AttachedProperty<TAttachedProperty>(this EntityBase entity)
        where TAttachedProperty : AttachedProperty
    {
        // Looks the property up by its exact runtime type, so a subclass of TAttachedProperty that
        // is attached does not match and this still throws.
        if (GetAttachedProperty(entity, typeof(TAttachedProperty)) is not TAttachedProperty property)
        {
            // Thrown both when no property of that type is attached and when the lookup returns
            // null.
            throw new AttachedPropertyNotFound<TAttachedProperty>(entity);
        }

        return property;
    }

    /// <summary>
    /// Tries to get an attached property of specified type.
    /// </summary>
    /// <typeparam name="TAttachedProperty">Type of attached property.</typeparam>
    /// <param name="entity">The entity.</param>
    /// <param name="property">Value of attached property.</param>
    /// <returns>True if the property was successfully retrieved, false otherwise.</returns>
    public static bool TryGetAttachedProperty<TAttachedProperty>(this EntityBase entity, out TAttachedProperty property)
        where TAttachedProperty : AttachedProperty
    {
        // The "as" cast never throws here; a missing property comes back as null and the method
        // reports false.
        property = GetAttachedProperty(entity, typeof(TAttachedProperty)) as TAttachedProperty;

        return property != null;
    }
    
    /// <summary>
    /// Tries to get an attached property of specified type.
    /// </summary>
    /// <param name="entity">The entity.</param>
    /// <param name="attachedPropertyType">Type of attached property.</param>
    /// <param name="property">Value of attached property.</param>
    /// <returns>True if the property was successfully retrieved, false otherwise.</returns>
    public static bool TryGetAttachedProperty(this EntityBase entity, Type attachedPropertyType, out AttachedProperty property)
    {
        // Matches on exact runtime type, so passing a base type finds nothing even if a derived
        // property is attached.
        property = GetAttachedProperty(entity, attachedPropertyType);

        return property != null;
    }

    private static AttachedProperty GetAttachedProperty(EntityBase entity, Type attachedPropertyType)
    {
        // SingleOrDefault throws if two properties of the same type are attached, so callers rely
        // on one instance per type.
        return entity.AttachedProperties.SingleOrDefault(p => p.GetType() == attachedPropertyType);
    }
}
