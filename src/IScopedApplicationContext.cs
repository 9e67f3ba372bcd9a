/*
 * An application context whose underlying context can be replaced through SetContext.
 */
namespace FendaVia.Em2s
{
    internal interface IScopedApplicationContext : IApplicationContext
    {
        void SetContext(IApplicationContext context);
    }
}
