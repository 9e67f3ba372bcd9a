/*
 * Internal contract for entities carrying a replaceable collection of attached properties.
 */
using System.Collections.ObjectModel;

namespace FendaVia.Em2s
{
    internal interface IAttachableEntity
    {
        Collection<AttachedProperty> AttachedProperties { get; set; }
    }
}
