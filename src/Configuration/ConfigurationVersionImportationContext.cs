/*
 * Gathers the outcome of one importation run. Importers add entities, declare entity types that
 * should have no instances, record errors and ask for references to be resolved; CreateResults
 * then packages all of it into a ConfigurationVersionImportationResults. The entity list and the
 * no-instance type list depend on each other: declaring a type fails once an entity of that type
 * exists, and adding an entity withdraws any earlier declaration of its type. Every added entity
 * is also registered with the reference resolver, which supplies the missing references.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;

namespace FendaVia.Em2s.Configuration;

internal sealed class ConfigurationVersionImportationContext
    : IConfigurationVersionImportationContext, IServiceProvider
{
    private readonly IServiceProvider serviceProvider;
    private readonly IList<EntityBase> entities;
    /// <summary>
    /// Read-only view over the live entities list, so callers see every later AddEntity without
    /// being able to modify the list.
    /// </summary>
    private readonly ReadOnlyCollection<EntityBase> entitiesCollection;
    private readonly IList<Type> entityTypesWithNoInstances;
    private readonly ReadOnlyCollection<Type> entityTypesWithNoInstancesCollection;
    private readonly IList<ConfigurationVersionImportationError> errors;
    private readonly EntityReferenceResolver referenceResolver;
    private readonly IProgress progress;

    internal ConfigurationVersionImportationContext(
        IServiceProvider serviceProvider,
        IProgress progress)
    {
        ValidationHelper.IsNotNull(serviceProvider);
        ValidationHelper.IsNotNull(progress);

        this.serviceProvider = serviceProvider;
        this.entities = new List<EntityBase>();
        this.entitiesCollection = new ReadOnlyCollection<EntityBase>(this.entities);
        this.entityTypesWithNoInstances = new List<Type>();
        this.entityTypesWithNoInstancesCollection = new ReadOnlyCollection<Type>(this.entityTypesWithNoInstances);
        this.errors = new List<ConfigurationVersionImportationError>();
        this.referenceResolver = new EntityReferenceResolver(ConfigurationPersistableObjectVisitorContext.Instance);
        this.progress = progress;
    }

    public ReadOnlyCollection<EntityBase> Entities
    {
        get
        {
            return this.entitiesCollection;
        }
    }

    public IProgress Progress
    {
        get { return this.progress; }
    }

    public void AddNoEntity(Type type)
    {
        ValidationHelper.IsNotNull(type);
        ContractReboot.Requires<ArgumentException>(!type.IsAbstract);
        ContractReboot.Requires<ArgumentException>(type.IsClass);

        // Matching is on the exact runtime type, so an instance of a derived class does not block
        // declaring its base class.
        if (this.Entities.Any(entity => entity.GetType() == type))
        {
            throw new InvalidOperationException(StringHelper.FormatCurrentCulture(
                ConfigurationResources.UnableToDeclareNoEntityWhenEntityAlreadyAdded,
                type.Name));
        }

        // The same type may be added more than once; AddEntity removes every copy.
        entityTypesWithNoInstances.Add(type);
    }

    public void AddEntity(EntityBase entity)
    {
        ValidationHelper.IsNotNull(entity);
        ValidationHelper.IsFalse<ArgumentException>(
            this.Entities.Contains(entity),
            nameof(Entities));

        Type entityType = entity.GetType();
        // Walks backwards so RemoveAt does not shift indices still to be visited: with [A, B, A]
        // and an entity of type A, index 2 and then index 0 are removed, leaving [B].
        for (int i = this.entityTypesWithNoInstances.Count - 1; i >= 0; i--)
        {
            if (this.entityTypesWithNoInstances[i] == entityType)
            {
                entityTypesWithNoInstances.RemoveAt(i);
            }
        }

        this.entities.Add(entity);

        // Registration makes this entity known to the resolver used by ResolveEntityReferenceTo
        // and CreateResults.
        this.referenceResolver.RegisterEntity(entity);
    }

    public void AddError(ConfigurationVersionImportationError error)
    {
        ValidationHelper.IsNotNull(error);

        this.errors.Add(error);
    }

    public void ResolveEntityReferenceTo(
        EntityBase entity,
        IEntityReference reference,
        Guid referenceId)
    {
        ValidationHelper.IsNotNull(entity);
        ValidationHelper.IsNotNull(reference);
        ValidationHelper.IsValidId(referenceId);

        this.referenceResolver.ResolveTo(entity, reference, referenceId);
    }

    public object? TryGetService(Type serviceType)
    {
        return this.serviceProvider.TryGetService(serviceType);
    }

    internal ConfigurationVersionImportationResults CreateResults()
    {
        // Missing references are taken from the resolver at the moment of this call, so later
        // resolutions are not reflected in the returned results.
        return new ConfigurationVersionImportationResults(
            this.entities,
            this.referenceResolver.GetMissingReferences(),
            this.errors,
            this.entityTypesWithNoInstancesCollection);
    }
}
