using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.Configuration;

/// <summary>
/// Represents an <see cref="EntityChangeSet"/> with importation errors.
/// </summary>
[DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
public sealed class ConfigurationVersionImportationChangeSet : EntityChangeSet
{
    /// <summary>
    /// Only the array is serialized; the read-only wrapper is derived from it.
    /// </summary>
    [DataMember(Name = "Errors")]
    private ConfigurationVersionImportationError[] errors;

    private ReadOnlyCollection<ConfigurationVersionImportationError> errorsCollection;

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationVersionImportationChangeSet"/>
    /// class with the specified change set and errors.
    /// </summary>
    /// <param name="changeSet">
    /// The external entity change set.
    /// </param>
    /// <param name="errors">
    /// A collection of configuration importation errors that specify exactly what errors
    /// occurred when entities in <paramref name="changeSet"/> were transformed. <paramref name="errors"/>
    /// can be empty if no errors occurred.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// <para><paramref name="changeSet"/> is <see langword="null"/>.</para>
    /// <para>-or-</para>
    /// <para><paramref name="errors"/> is <see langword="null"/>.</para>
    /// </exception>
    /// <exception cref="ArgumentException">
    /// A object in <paramref name="errors"/> is <see langword="null"/>.
    /// </exception>
    public ConfigurationVersionImportationChangeSet(
        EntityChangeSet changeSet,
        IEnumerable<ConfigurationVersionImportationError> errors)
        : base(changeSet.Inserts, changeSet.Updates, changeSet.Deletes, changeSet.Unchanged)
    {
        ValidationHelper.IsNotNull(changeSet);
        // Rejects a null sequence or a null item; an empty sequence is allowed when no errors
        // occurred.
        ValidationHelper.AllItemsAreNotNull(errors);

        // Snapshot of the errors so the collection cannot change after construction.
        this.errors = errors.ToArray();
        this.errorsCollection = new ReadOnlyCollection<ConfigurationVersionImportationError>(this.errors);
    }

    /// <summary>
    /// Gets a read-only collection of configuration importation errors encountered
    /// in <see cref="EntityChangeSet.Inserts"/>, <see cref="EntityChangeSet.Updates"/>,
    /// <see cref="EntityChangeSet.Deletes"/>, and <see cref="EntityChangeSet.Unchanged"/>.
    /// </summary>
    public ReadOnlyCollection<ConfigurationVersionImportationError> Errors
    {
        get { return this.errorsCollection; }
    }

    /// <summary>
    /// The constructor does not run on deserialization, so the wrapper is rebuilt here or Errors
    /// would be null.
    /// </summary>
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        this.errorsCollection = new ReadOnlyCollection<ConfigurationVersionImportationError>(this.errors);
    }
}
