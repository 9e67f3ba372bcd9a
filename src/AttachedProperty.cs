using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s;

/// <summary>
/// Representa uma propriedade não mapeada individualmente para as entidades da aplicação
/// Essas propriedades permitem dados ciclo de vida independente da entidade a que pertencem
/// </summary>
[DataContract(Name = "AttachedProperty", Namespace = Em2sConstants.Em2sXmlNamespace)]
[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.AttachedProperty))]
public abstract class AttachedProperty
{
    /// <summary>
    /// Gets the Entity owner of the attached property.
    /// </summary>
    public IEntityBase Entity { get; private set; }

    /// <summary>
    /// Sets the attached property owner when the AttachedPropertySet is initialized
    /// </summary>
    /// <param name="entity"></param>
    internal void SetEntity(IEntityBase entity)
    {
        // This replaces any owner already set; null is accepted.
        this.Entity = entity;
    }

    /// <summary>
    /// Save the attached property
    /// </summary>
    /// <param name="context"></param>
    internal void Save(IEntitySavingContext context)
    {
        // Save checks the context before the virtual hook runs, so an override that skips the base
        // call still gets a non-null context.
        ValidationHelper.IsNotNull(context, nameof(context));
        OnSave(context);
    }

    /// <summary>
    /// Method to save the attached property
    /// </summary>
    /// <param name="context"></param>
    protected virtual void OnSave(IEntitySavingContext context)
    {
        // The base implementation does nothing except check the context.
        ValidationHelper.IsNotNull(context, nameof(context));
    }
}
