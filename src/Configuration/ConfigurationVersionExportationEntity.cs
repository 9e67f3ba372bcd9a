using System.Runtime.Serialization;
using FendaVia.Em2s.Metadata;

namespace FendaVia.Em2s.Configuration;

/// <summary>
/// Represents a configuration entity that has been exported from a configuration.
/// </summary>
[DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
public sealed class ConfigurationVersionExportationEntity
{
    /// <summary>
    /// Only the CLR type is used at run time; it is not a data member, so it is rebuilt from the
    /// data contract name after deserialization.
    /// </summary>
    private Type type;

    /// <summary>
    /// Holds the data contract full name only while serializing or deserializing, so the serialized
    /// form never carries a CLR type name.
    /// </summary>
    [DataMember(Name = "Type")]
    private string? dataContractFullname;

    [DataMember(Name = "Count")]
    private int count;

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationVersionExportationEntity"/>
    /// class with the specified type and count.
    /// </summary>
    /// <param name="type">
    /// The type of configuration entity.
    /// </param>
    /// <param name="count">
    /// The total number of entities of type <paramref name="type"/> that were exported.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="type"/> is <see langword="null"/>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="count"/> is not greater than zero.
    /// </exception>
    public ConfigurationVersionExportationEntity(Type type, int count)
    {
        ValidationHelper.IsNotNull(type, nameof(type));
        // A zero count is rejected, so an entity type with no exported instances never appears in
        // the results.
        ValidationHelper.IsGreaterThan(count, 0);

        this.type = type;
        this.count = count;
    }

    /// <summary>
    /// Gets the type of configuration entity.
    /// </summary>
    public Type Type
    {
        get { return type; }
    }

    /// <summary>
    /// Gets the total number of entities of type <see cref="ConfigurationVersionExportationEntity.Type"/>
    /// that were exported.
    /// </summary>
    public int Count
    {
        get { return count; }
    }

    /// <summary>
    /// Resolves the data contract name from the current model metadata just before writing;
    /// serialization throws if no metadata exists or the type is not registered.
    /// </summary>
    [OnSerializing]
    private void OnSerializing(StreamingContext context)
    {
        if (ModelMetadata.Current == null)
        {
            throw new InvalidOperationException(ConfigurationResources.NoModelMetadataCreated);
        }

        // Get the configuration entity run-time metadata for this type.
        var typeMetadata = ModelMetadata.Current.GetTypeMetadata(type);

        if (typeMetadata == null)
        {
            throw new InvalidOperationException(StringHelper.FormatCurrentCulture(
                ConfigurationResources.EntityNotRegistered, type));
        }

        // The type should have a valid DataContractFullName available.
        if (typeMetadata.DataContractFullName == null)
        {
            throw new InvalidOperationException(StringHelper.FormatCurrentCulture(
                ConfigurationResources.NoDataContractFullname, type));
        }

        this.dataContractFullname = typeMetadata.DataContractFullName;
    }

    /// <summary>
    /// Clears the temporary name once writing ends so it does not linger on the instance.
    /// </summary>
    [OnSerialized]
    private void OnSerialized(StreamingContext context)
    {
        this.dataContractFullname = null;
    }

    /// <summary>
    /// Maps the serialized data contract name back to the CLR type, which needs the same model
    /// metadata that was current when exporting.
    /// </summary>
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        if (ModelMetadata.Current == null)
        {
            throw new InvalidOperationException(ConfigurationResources.NoModelMetadataCreated);
        }

        var typeMetadata = ModelMetadata.Current.GetTypeMetadata(this.dataContractFullname!);

        if (typeMetadata == null)
        {
            throw new InvalidOperationException(StringHelper.FormatCurrentCulture(
                ConfigurationResources.EntityNotRegistered, this.dataContractFullname));
        }

        this.type = typeMetadata.ClrType;
        // The name is cleared once the type is set, so Type is the only state left after
        // deserialization.
        this.dataContractFullname = null;
    }
}
