/*
 * Creates an auto-configuration saving context from a repository and the read-only entity set
 * being configured.
 */
namespace FendaVia.Em2s.Configuration
{
    public interface IAutoConfigurationEntitySavingContextFactory
    {
        IAutoConfigurationEntitySavingContext Create(IConfigurationRepository repository, ReadOnlyEntitySet entities);
    }
}
