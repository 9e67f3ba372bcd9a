/*
 * Builds the extension service from the configuration application's three registries, sharing them
 * rather than starting with empty ones.
 */
namespace FendaVia.Em2s;

using FendaVia.Em2s.Configuration;

internal class EntityExtensionServiceConfiguration : EntityExtensionServiceBase
{
    public EntityExtensionServiceConfiguration(ConfigurationApplicationConfiguration applicationConfiguration) : base(
        applicationConfiguration.AttachedProperties,
        applicationConfiguration.AttachedEntities,
        applicationConfiguration.AttachedScalarTimeSeries)
    {
    }
}
