using FendaVia.Em2s.Configuration;
using System;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// Represents a legacy implemenation for <see cref="IConfigurationRepositoriesFactory"/>.
/// </summary>
/// <remarks>
/// The simulation configurations are not yet using the same repository as IHM ones.
/// IHM configurations are use to be created using a Json files and copied on two repositories :
///   - execution repository
///   - configuration repository (TFS and with configuration history)
/// For now, we ignore data in execution repository for configuration (to not break IHM).
/// </remarks>
internal sealed class LegacyConfigurationRepositoriesFactory : IConfigurationRepositoriesFactory
{
    /// <summary>
    /// The application.
    /// </summary>
    private readonly IExecutionApplication application;

    /// <summary>
    /// The internal configuration application.
    /// </summary>
    private readonly IConfigurationApplication internalConfigurationApplication;

    /// <summary>
    /// The type of configuration repository.
    /// </summary>
    private readonly Type configurationRepositoryType;

    /// <summary>
    /// Initializes a new instance of the LegacyConfigurationRepositoriesFactory class.
    /// </summary>
    /// <param name="application">The application.</param>
    /// <param name="configuration">The configuration.</param>
    public LegacyConfigurationRepositoriesFactory(IExecutionApplication application, ExecutionApplicationConfiguration configuration)
    {
        ValidationHelper.IsNotNull(application, nameof(application));
        ValidationHelper.IsNotNull(configuration, nameof(configuration));

        this.application = application;
        // The type is read once here; every repository is built from it by reflection.
        this.configurationRepositoryType = configuration.ConfigurationRepositoryType;

        // Application for compatibility with LegacyConfigurationVersionManager and legacy classes
        this.internalConfigurationApplication = new InternalConfigurationApplication(application, this);
    }

    /// <summary>
    /// Gets the configuration application.
    /// </summary>
    public IConfigurationApplication Application => this.internalConfigurationApplication;

    /// <summary>
    /// Creates the configuration repository.
    /// </summary>
    /// <param name="version">The version.</param>
    /// <returns>The configuration repository.</returns>
    public IConfigurationRepository CreateConfigurationRepository(ConfigurationVersion version)
    {
        ValidationHelper.IsNotNull(version, nameof(version));

        // Normal creation passes false for the auto configuration flag and no user.
        return CreateInstance(version, false);
    }

    /// <summary>
    /// Creates the configuration repository for auto configuration.
    /// </summary>
    /// <param name="version">The version.</param>
    /// <returns>The configuration repository.</returns>
    public IConfigurationRepository CreateConfigurationRepositoryForAutoConfiguration(ConfigurationVersion version)
    {
        ValidationHelper.IsNotNull(version, nameof(version));

        return CreateInstance(version, true);
    }

    /// <summary>
    /// Creates the instance.
    /// </summary>
    /// <param name="version">The version.</param>
    /// <param name="fromAutoConfiguration">Indicate if it's from an auto configuration process.</param>
    /// <param name="user">The user. null allowed.</param>
    /// <returns>The instance.</returns>
    private IConfigurationRepository CreateInstance(ConfigurationVersion version, bool fromAutoConfiguration, ConfigurationUser user = null)
    {
        // The configured type needs a public constructor taking the application, version, flag,
        // user and service provider in this order; otherwise Activator throws at run time, not at
        // startup.
        return (IConfigurationRepository)Activator.CreateInstance(
            this.configurationRepositoryType,
            this.internalConfigurationApplication,
            version,
            fromAutoConfiguration,
            user,
            null);
    }
}
