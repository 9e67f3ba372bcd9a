using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Execution;

/// <summary>Représente les paramètres de simulation pour le lancement d'une boucle de calcul.</summary>
public sealed class DefaultSimulationSettings
{
    /// <summary>Constantes de comportements pour le lancement de la simulation.</summary>
    private readonly ConfigurationVersion configurationVersion;

    /// <summary>
    /// Only a configuration version that has already been saved can drive a simulation run.
    /// </summary>
    public DefaultSimulationSettings(ConfigurationVersion configurationVersion)
    {
        ValidationHelper.IsNotNull(configurationVersion, nameof(configurationVersion));
        // A version still flagged as new is rejected with an ArgumentException.
        ValidationHelper.IsFalse<ArgumentException>(configurationVersion.IsNew, nameof(configurationVersion.IsNew));
        this.configurationVersion = configurationVersion;
    }

    /// <summary>Constantes de comportements pour le lancement de la simulation.</summary>
    public ConfigurationVersion ConfigurationVersion => configurationVersion;
}
