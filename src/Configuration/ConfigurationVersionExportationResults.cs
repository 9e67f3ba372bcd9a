using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.Configuration;

/// <summary>
/// Represents the results of an exportation of changes to a configuration.
/// </summary>
[DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
public sealed class ConfigurationVersionExportationResults
{
    [DataMember(Name = "Entities")]
    private ConfigurationVersionExportationEntity[] entities;

    private ReadOnlyCollection<ConfigurationVersionExportationEntity> entitiesCollection;

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationVersionExportationResults"/>
    /// class with the specified collection of entities that were exported.
    /// </summary>
    /// <param name="entities">
    /// The collection of entities that were exported.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="entities"/> is <see langword="null"/>.
    /// </exception>
    public ConfigurationVersionExportationResults(
        IEnumerable<ConfigurationVersionExportationEntity> entities)
    {
        ValidationHelper.IsNotNull(entities);

        // Copies the input into an array so later changes to the caller's sequence do not change
        // the results.
        this.entities = entities.ToArray();
        // The read-only wrapper shares this array, which is never exposed directly.
        this.entitiesCollection = new ReadOnlyCollection<ConfigurationVersionExportationEntity>(this.entities);
    }

    /// <summary>
    /// Gets a read-only collection of entities that were exported.
    /// </summary>
    public ReadOnlyCollection<ConfigurationVersionExportationEntity> Entities
    {
        get { return this.entitiesCollection; }
    }

    /// <summary>
    /// Deserialization bypasses the constructor, so the wrapper has to be rebuilt from the
    /// deserialized array.
    /// </summary>
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        this.entitiesCollection = new ReadOnlyCollection<ConfigurationVersionExportationEntity>(this.entities);
    }
}
