/*
 * Flags an object that is not relevant when used as a context.
 */
namespace FendaVia.Em2s
{
    public interface IRelevantContext
    {
        bool IsNotRelevantAsContext { get; }
    }
}
