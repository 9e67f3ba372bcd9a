/*
 * Caches configuration data per version. It returns the physical repository for a version,
 * optionally for auto-configuration or for a specific user, and serves object caches on request.
 * It can warm the caches, reset a user's version, dispose a version's cache, or transfer a user's
 * previous version cache to a new version. IsLoaded reports whether loading has happened.
 */
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s
{
    public interface IConfigurationRepositoryCacheManager
    {
        public bool IsLoaded { get; }

        IConfigurationRepository GetPhysicalConfigurationRepository(ConfigurationVersion version, bool fromAutoConfiguration = false, ConfigurationUser user = null);

        IObjectRepositoryCache Get(ObjectRepositoryCacheRequest request);

        ConfigurationRepositoryCacheWarmInfo Warm(ConfigurationRepositoryCacheWarmContext context);

        void ResetUserVersion(ConfigurationRepositoryCacheWarmContext context);

        void DisposeVersionCache(int versionId);

        void TransferVersionCache(ConfigurationVersion previousVersion, ConfigurationUser user, ConfigurationVersion newVersion);
    }
}
