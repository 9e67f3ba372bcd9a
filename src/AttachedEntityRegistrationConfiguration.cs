using System;

namespace FendaVia.Em2s;

/// <summary>
/// Representa uma configuração para uma attached entity
/// </summary>
/// <typeparam name="TAttachedEntity"></typeparam>
internal class AttachedEntityRegistrationConfiguration<TAttachedEntity> : BaseAttachedEntityRegistrationConfiguration
    where TAttachedEntity : EntityBase // Attached entity must inherits from EntityBase as EntityBent depends on the Kind Validator
{
    /// <param name="tag">The tag of the attached entity</param>
    /// <param name="configurationAction">The action to apply to the attachment entity</param>
    public AttachedEntityRegistrationConfiguration(AttachedEntityTag tag, Action<AttachedEntityConfigurationContext<TAttachedEntity>> configurationAction = null)
        : base(tag, typeof(TAttachedEntity), ctx => configurationAction?.Invoke(new AttachedEntityConfigurationContext<TAttachedEntity>((TAttachedEntity)ctx.Entity, ctx.ConfigurationRepository)))
    {
        // The base class receives a wrapper that casts ctx.Entity to TAttachedEntity; an entity of
        // another type throws InvalidCastException when the action runs.
        ConfigurationAction = configurationAction;
    }

    /// <summary>
    /// The action to apply to the attachment entity
    /// </summary>
    public Action<AttachedEntityConfigurationContext<TAttachedEntity>> ConfigurationAction { get; }
}
