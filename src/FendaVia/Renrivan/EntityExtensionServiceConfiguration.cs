namespace FendaVia.Renrivan;

using FendaVia.Renrivan.Configuration;

/// <summary>
/// Reads the registration maps from the configuration side of the application.
/// </summary>
internal class EntityExtensionServiceConfiguration : EntityExtensionServiceBase
{
    public EntityExtensionServiceConfiguration(ConfigurationApplicationConfiguration applicationConfiguration) : base(
        applicationConfiguration.AttachedProperties,
        applicationConfiguration.AttachedEntities,
        applicationConfiguration.AttachedScalarTimeSeries)
    {
    }
}
