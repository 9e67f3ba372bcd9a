/*
 * Gives entity configuration code access to the configuration repository.
 */
namespace FendaVia.Em2s.Configuration
{
    public interface IEntityConfigurationContext
    {
        IConfigurationRepository Repository { get; }
    }
}
