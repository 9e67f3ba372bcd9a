using System.Runtime.Serialization;

using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s;

/// <summary>
/// Represents the parameters of a <see cref="StandardQuantity"/>.
/// </summary>
[DataContract(Name = "StandardQuantity", Namespace = "http://schemas.em2s.example/em2s/1.0.0")]
[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.StandardQuantity))]
public class StandardQuantity : Quantity
{
    /// <summary>
    /// Gets or sets the physical quantity to convert in.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Type))]
    public string Type { get; set; }
}
