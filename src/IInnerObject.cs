/*
 * Internal, settable link from an inner object back to its root object.
 */
namespace FendaVia.Em2s
{
    internal interface IInnerObject
    {
        object Root { get; set; }
    }
}
