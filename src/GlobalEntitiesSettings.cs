namespace FendaVia.Em2s;

using System.Configuration;

/// <summary>
/// Represents a global entities settings section.
/// </summary>
public sealed class GlobalEntitiesSettings : ConfigurationElement
{
    public const string SerializeEmbeddedEntitiesAttributeName = "serializeEmbeddedEntities";
    public const string GlobalModelsSettingsElementName = "globalModelsSettings";

    /// <summary>
    /// Gets or sets a value indicating whether embedded entities should be serialized.
    /// </summary>
    /// <value>
    /// <see langword="true"/> to serialize embedded entities; otherwise, <see langword="false"/>.
    /// </value>
    [ConfigurationProperty(SerializeEmbeddedEntitiesAttributeName, DefaultValue = true)]
    public bool SerializeEmbeddedEntities
    {
        // The cast is safe because the attribute is declared as bool with a default of true, so it
        // is never null.
        get => (bool)this[SerializeEmbeddedEntitiesAttributeName];
        set => this[SerializeEmbeddedEntitiesAttributeName] = value;
    }

    /// <summary>
    /// Gets entities global settings.
    /// </summary>
    [ConfigurationProperty(GlobalModelsSettingsElementName)]
    public GlobalModelsSettings GlobalModelsSettings => (GlobalModelsSettings)this[GlobalModelsSettingsElementName];
}
