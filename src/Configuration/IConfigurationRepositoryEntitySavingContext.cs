/*
 * Builds the saving context for an entity that is being saved into the given repository.
 */
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Configuration
{
    public interface IConfigurationRepositoryEntitySavingContext
    {
        IEntitySavingContext CreateContext(EntityBase entity, IConfigurationRepository repository);
    }
}
