/*
 * Internal access to the entity that a mapping is attached to.
 */
namespace FendaVia.Em2s
{
    internal interface IAttachedEntityMappingInternal
    {
        EntityBase AttachedEntity { get; }
    }
}
