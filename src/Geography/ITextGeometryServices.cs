/*
 * Creates text geometry writers and readers.
 */
namespace FendaVia.Em2s.Geography
{
    public interface ITextGeometryServices
    {
        ITextGeometryWriter CreateWriter();
        ITextGeometryReader CreateReader();
    }
}
