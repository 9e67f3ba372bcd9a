using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Names the version and the user whose configuration repository cache is warmed or reset.
    /// </summary>
    public sealed class ConfigurationRepositoryCacheWarmContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationRepositoryCacheWarmContext"/> class.
        /// </summary>
        /// <param name="version">The configuration version.</param>
        /// <param name="user">The user whose view of the version is cached.</param>
        public ConfigurationRepositoryCacheWarmContext(ConfigurationVersion version, ConfigurationUser user)
        {
            ValidationHelper.IsNotNull(version, nameof(version));

            Version = version;
            User = user;
        }

        /// <summary>
        /// Gets the configuration version.
        /// </summary>
        public ConfigurationVersion Version { get; }

        /// <summary>
        /// Gets the user whose view of the version is cached.
        /// </summary>
        public ConfigurationUser User { get; }
    }
}
