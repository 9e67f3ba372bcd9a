/*
 * Creates an object repository provider for a given repository context.
 */
namespace FendaVia.Em2s.Data
{
    internal interface IObjectRepositoryProviderFactory
    {
        IObjectRepositoryProvider Create(ObjectRepositoryContext context);
    }
}
