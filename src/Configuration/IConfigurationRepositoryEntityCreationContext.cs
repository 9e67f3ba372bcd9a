/*
 * Builds the creation context for an entity being created in a repository.
 */
namespace FendaVia.Em2s.Configuration
{
    public interface IConfigurationRepositoryEntityCreationContext
    {
        IEntityCreationContext CreateContext(EntityBase entity);
    }
}
