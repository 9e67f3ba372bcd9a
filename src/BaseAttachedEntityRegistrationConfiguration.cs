/*
 * Immutable holder of an attached-entity registration: the tag, the attached entity type, and an
 * optional action. ExtendEntities calls the action only after attaching succeeds, and skips it
 * when it is null.
 */
namespace FendaVia.Em2s;

internal class BaseAttachedEntityRegistrationConfiguration
{
    protected BaseAttachedEntityRegistrationConfiguration(
        AttachedEntityTag tag, Type attachedEntityType, Action<AttachedEntityConfigurationContext<EntityBase>> configurationAction)
    {
        Tag = tag;
        AttachedEntityType = attachedEntityType;
        ConfigurationAction = configurationAction;
    }

    public Type AttachedEntityType { get; }

    public AttachedEntityTag Tag { get; }

    public Action<AttachedEntityConfigurationContext<EntityBase>> ConfigurationAction { get; }
}
