/*
 * Internal flag telling whether a property is versioned.
 */
namespace FendaVia.Em2s
{
    internal interface IVersionableProperty
    {
        bool IsVersioned { get; }
    }
}
