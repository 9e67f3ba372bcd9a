/*
 * Creates an entity saving context builder bound to one repository.
 */
namespace FendaVia.Em2s.Configuration
{
    public interface IConfigurationRepositoryEntitySavingContextFactory
    {
        IConfigurationRepositoryEntitySavingContext Create(IConfigurationRepository repository);
    }
}
