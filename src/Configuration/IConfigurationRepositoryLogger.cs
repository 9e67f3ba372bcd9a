/*
 * Records an add, update or delete operation applied to an entity.
 */
namespace FendaVia.Em2s.Configuration
{
    public interface IConfigurationRepositoryLogger
    {
        void LogOperation(ConfigurationEntityOperationType operationType, EntityBase entity);
    }
}
