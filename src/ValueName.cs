using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s;

/// <summary>
/// Represents a value name.
/// </summary>
[DataContract(Namespace = "http://schemas.vendor.example/em2s/1.0.0")]
[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.NameValue))]
public class ValueName
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ValueName" /> class.
    /// </summary>
    public ValueName() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="ValueName" /> class.
    /// </summary>
    /// <exception cref="ArgumentException"><paramref name="name" /> is empty.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="name" /> is null.</exception>
    public ValueName(byte value, string name)
    {
        // Only this constructor checks the name. The setters allow any value, including null or
        // empty.
        ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));

        Value = value;
        Name = name;
    }

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    /// <value>The value.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Value))]
    public byte Value { get; set; }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Name))]
    public string Name { get; set; }
}
