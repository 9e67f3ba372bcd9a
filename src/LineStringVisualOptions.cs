namespace FendaVia.Em2s;

using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;

/// <summary>
/// Represents visual options of a line string.
/// </summary>
[DataContract(Namespace = "http://schemas.vendor.example/platform/1.0.0")]
[LocalizableDisplayName(typeof(EntitiesResources), "LineStringVisualOptions")]
public class LineStringVisualOptions
{
    /// <summary>
    /// Gets or sets the color of line.
    /// </summary>
    /// <value>
    /// The color of line.
    /// </value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "Color")]
    public string Color { get; set; }

    /// <summary>
    /// Gets or sets the opacity for the lines.
    /// </summary>
    /// <value>
    /// The opacity for the lines from 0 to 1, with 0 being fully transparent and 1 being fully
    /// opaque.
    /// </value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "Opacity")]
    public double Opacity { get; set; }

    /// <summary>
    /// Gets or sets the visual style of the lines.
    /// </summary>
    /// <value>
    /// The visual style of the lines.
    /// </value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "LineStyle")]
    public LineStyle LineStyle { get; set; }

    /// <summary>
    /// Gets or sets the width of the lines in the path geometry.
    /// </summary>
    /// <value>
    /// The width of the lines in the path geometry.
    /// </value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "LineWidth")]
    public int LineWidth { get; set; }
}
