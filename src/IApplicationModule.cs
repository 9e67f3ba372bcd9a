/*
 * A module that is initialized with an entity application module initialization context.
 */
namespace FendaVia.Em2s
{
    public interface IApplicationModule
    {
        void Initialize(EntityApplicationModuleInitializationContext context);
    }
}
