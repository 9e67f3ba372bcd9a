using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Configuration;

/// <summary>
/// Represents the result of a configuration importation operation.
/// </summary>
public sealed class ConfigurationVersionImportationResults
{
    private readonly ReadOnlyCollection<EntityBase> entities;
    private readonly ReadOnlyCollection<EntityReferencesMissing> missingReferences;
    private readonly ReadOnlyCollection<ConfigurationVersionImportationError> errors;
    private readonly ReadOnlyCollection<Type> entityTypesWithNoInstances;

    internal ConfigurationVersionImportationResults(
        IEnumerable<EntityBase> entities,
        IEnumerable<EntityReferencesMissing> missingReferences,
        IEnumerable<ConfigurationVersionImportationError> errors,
        IReadOnlyList<Type> entityTypesWithNoInstances)
    {
        ValidationHelper.AllItemsAreNotNull(entities);
        // Null items in entities, missing references and types are rejected.
        ValidationHelper.AllItemsAreNotNull(entities);
        ValidationHelper.AllItemsAreNotNull(missingReferences);
        ValidationHelper.AllItemsAreNotNull(entityTypesWithNoInstances);

         // Each collection is copied, so the results do not follow later changes to the context's
         // lists.
         this.entities = new ReadOnlyCollection<EntityBase>(entities.ToArray());
         this.missingReferences = new ReadOnlyCollection<EntityReferencesMissing>(missingReferences.ToArray());
         this.errors = new ReadOnlyCollection<ConfigurationVersionImportationError>(errors.ToArray());
         this.entityTypesWithNoInstances = entityTypesWithNoInstances.ToReadOnlyCollection();
    }

    /// <summary>
    /// Gets a read-only collection of entities that were imported.
    /// </summary>
    public ReadOnlyCollection<EntityBase> Entities
    {
        get { return this.entities; }
    }

    /// <summary>
    /// Gets a read-only collection of missing reference errors that occurred
    /// during importation.
    /// </summary>
    public ReadOnlyCollection<EntityReferencesMissing> MissingReferences
    {
        get { return this.missingReferences; }
    }

    /// <summary>
    /// Gets a read-only collection of errors that occurred during importation.
    /// </summary>
    public ReadOnlyCollection<ConfigurationVersionImportationError> Errors
    {
        get { return this.errors; }
    }

    /// <summary>
    /// Gets a read-only collection of entity <see cref="Type"/> objects that should
    /// be cleared but have no entity objects imported.
    /// </summary>
    internal ReadOnlyCollection<Type> EntityTypesWithNoInstances
    {
        // Internal so that only this assembly acts on types that should be cleared.
        get { return this.entityTypesWithNoInstances; }
    }
}
