/*
 * Exposes one settable flag telling a compute method whether to extend the previous value.
 */
namespace FendaVia.Em2s.ComputeMethods
{
    public interface IMethodWithPreviousValueExtension
    {
        bool ExtendPreviousValue { get; set; }
    }
}
