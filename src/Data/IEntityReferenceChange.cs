/*
 * Pairs an entity reference with a change that ApplyChange carries out.
 */
namespace FendaVia.Em2s.Data;

internal interface IEntityReferenceChange
{
    IEntityReference Reference { get; }
    void ApplyChange();
}
