namespace FendaVia.Em2s
{
    /// <summary>
    /// What an <see cref="IConfigurationRepositoryCacheManager"/> reports after warming a cache.
    /// </summary>
    public sealed class ConfigurationRepositoryCacheWarmInfo
    {
    }
}
