/*
 * Creates an entity creation context builder bound to one repository.
 */
namespace FendaVia.Em2s.Configuration
{
    public interface IConfigurationRepositoryEntityCreationContextFactory
    {
        IConfigurationRepositoryEntityCreationContext Create(IConfigurationRepository repository);
    }
}
