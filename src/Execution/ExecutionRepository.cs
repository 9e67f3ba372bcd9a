using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Data;
using FendaVia.Em2s.Data.Sql;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Linq;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// Represents an entity repository for current execution.
/// </summary>
public sealed class ExecutionRepository : IExecutionRepository
{
    /// <summary>
    /// The name of execution repository connection string.
    /// </summary>
    private const string ConnectionStringName = "ExecutionRepository";

    /// <summary>
    /// The trace source.
    /// </summary>
    private static readonly TraceSource traceSource = TraceSourceExtensions.Create<ExecutionRepository>();

    /// <summary>
    /// Indicate that the database version has been checked.
    /// </summary>
    private static bool databaseVersionChecked;

    /// <summary>
    /// The object repository context.
    /// </summary>
    private readonly ObjectRepositoryContext context;

    /// <summary>
    /// The object repository provider factory.
    /// </summary>
    private readonly IObjectRepositoryProviderFactory repositoryProviderFactory;

    /// <summary>
    /// The root embedded entities.
    /// </summary>
    private readonly IDictionary<Guid, IEntityBase> embeddedEntities;

    /// <summary>
    /// Initializes a new instance of the ExecutionRepository class.
    /// </summary>
    /// <param name="application">The execution application.</param>
    /// <param name="simulation">The simulation.</param>
    public ExecutionRepository(IExecutionApplication application, Simulation simulation)
    {
        // Both arguments are checked before any configuration or database work, so a null input
        // fails without touching the connection string or the version check.
        ValidationHelper.IsNotNull(application, nameof(application));
        ValidationHelper.IsNotNull(simulation, nameof(simulation));

        // The connection string comes from the application's IConfiguration service under the name
        // ExecutionRepository, with a default fallback; a null result means no usable entry
        // exists.
        var connectionString = SqlConfiguration.GetConnectionStringWithDefaultFallback(application.TryGetService<IConfiguration>(), ConnectionStringName);
        if (connectionString == null)
        {
            throw new InvalidOperationException(ExecutionResources.NoConnectionString.FormatCurrentCulture(ConnectionStringName));
        }

        // The version check runs once per process, since the flag is static and shared by every
        // instance; it is set only after the check returns, so a throwing check is retried by the
        // next constructor.
        if (!databaseVersionChecked)
        {
            Em2sSqlDatabase.CheckRequiredDatabaseVersion(SqlClientFactory.Instance, connectionString, this);
            databaseVersionChecked = true;
        }

        // Create context
        this.context = ObjectRepositoryContext.CreateExecutionContext(simulation.VersionId, simulation.Id, ExecutionPersistableObjectVisitorContext.Instance);

        SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
        // The connection string is rebuilt with a fixed type system version so every provider
        // created by the factory sees the same SQL type mapping, whatever the configured string
        // says.
        builder.TypeSystemVersion = "SQL Server 2012";
        this.repositoryProviderFactory = new SqlObjectRepositoryProviderFactory(SqlClientFactory.Instance, builder.ToString());

        // Create embedded entities
        // Compute all dependent embedded entities (recursive). Use a recursive collection selector to get all children
        // and also children of children.
        // Create:
        // KEY: embedded entity id.
        // VALUE: root entity (singleton).
        this.embeddedEntities = new Dictionary<Guid, IEntityBase>();
        // Only root entities that own at least one embedded entity are indexed; roots with a null
        // list have nothing to redirect.
        foreach (var rootEntity in GetRootEntities(application.ExecutionManager.EntityStore.Entities).Where(r => r.Value != null))
        {
            foreach (var entity in rootEntity.Value)
            {
                // An embedded entity reachable from more than one root keeps the first root seen,
                // so Add never throws on a duplicate id.
                if (!this.embeddedEntities.ContainsKey(entity.Id))
                {
                    this.embeddedEntities.Add(entity.Id, rootEntity.Key);
                }
            }
        }
    }

    /// <summary>
    /// Gets the trace source.
    /// </summary>
    internal static TraceSource TraceSource => traceSource;

    /// <summary>
    /// Fill the specified objects.
    /// </summary>
    /// <param name="objects">The objects. null not allowed.</param>
    public void Fill(IEnumerable<IObjectBase> objects)
    {
        // A null sequence, a null element or an element with an empty Guid is rejected before any
        // repository work starts.
        ContractReboot.Requires<ArgumentNullException>(objects != null, null);
        ContractReboot.Requires<ArgumentException>(ContractReboot.ForAll(objects, obj => obj != null && obj.Id != Guid.Empty), null);

        ObjectRepository repository = new ObjectRepository(this.repositoryProviderFactory, this.context);
        // Embedded objects are swapped for their root entity, so the fill always runs on whole
        // roots rather than on fragments.
        repository.Fill(GetRootObjects(objects));
    }

    /// <summary>
    /// Save the specified entities.
    /// </summary>
    /// <param name="objects">The objects. null not allowed.</param>
    public void Save(IEnumerable<IObjectBase> objects)
    {
        ValidationHelper.IsNotNull(objects, nameof(objects));
        ContractReboot.Requires<ArgumentException>(ContractReboot.ForAll(objects, obj => obj != null && obj.Id != Guid.Empty), null);

        ObjectRepository repository = new ObjectRepository(this.repositoryProviderFactory, this.context);
        repository.Save(GetRootObjects(objects));
        // Save only stages the root objects; nothing is written until SaveChanges runs, so the two
        // calls must stay in this order.
        repository.SaveChanges(new ObjectRepositorySaveChangesOptions());
    }

    /// <summary>
    /// Gets the root entities of specific entities.
    /// </summary>
    /// <param name="entities">The entities.</param>
    /// <returns>The root entities.</returns>
    private static IDictionary<IEntityBase, IList<IEntityBase>> GetRootEntities(IEnumerable<IEntityBase> entities)
    {
        IDictionary<IEntityBase, IList<IEntityBase>> rootEntities = new Dictionary<IEntityBase, IList<IEntityBase>>();
        foreach (EntityBase entity in entities)
        {
            IList<IEntityBase> embeddedEntities;
            // RecursiveSelect walks children of children, so an embedded entity at any depth is
            // listed; entries with a null Instance are dropped.
            var embeddedEntityProperties = ObjectHelper.GetEmbeddedEntities(entity, ConfigurationPersistableObjectVisitorContext.Instance).RecursiveSelect(po => po.Children).Where(embeddedEntity => embeddedEntity.Instance != null).ToArray();
            if (embeddedEntityProperties.Length != 0)
            {
                embeddedEntities = new List<IEntityBase>();
                foreach (var embeddedEntityProperty in embeddedEntityProperties)
                {
                    embeddedEntities.Add(embeddedEntityProperty.Instance);
                }
            }
            else
            {
                // Null rather than an empty list marks an entity that embeds nothing; callers
                // filter on null.
                embeddedEntities = null;
            }

            // Every entity is added first, even those that are themselves embedded, because which
            // entities are embedded is known only after all of them are scanned.
            rootEntities.Add(entity, embeddedEntities);
        }

        // Remove embedded entities
        foreach (var list in rootEntities.Values.Where(list => list != null).ToArray())
        {
            foreach (var embeddedEntity in list)
            {
                if (rootEntities.ContainsKey(embeddedEntity))
                {
                    // What remains are only top-level roots; for example, if A embeds B and B
                    // embeds C, B and C are removed and A maps to the list B, C.
                    rootEntities.Remove(embeddedEntity);
                }
            }
        }

        return rootEntities;
    }

    /// <summary>
    /// Gets the root objects.
    /// </summary>
    /// <param name="objects">The objects.</param>
    /// <returns>The root objects.</returns>
    private IEnumerable<IObjectBase> GetRootObjects(IEnumerable<IObjectBase> objects)
    {
        foreach (var obj in objects)
        {
            IEntityBase rootEntity;
            // An id found in the map is replaced by its root, so two objects embedded in the same
            // root yield that root twice.
            if (this.embeddedEntities.TryGetValue(obj.Id, out rootEntity))
            {
                yield return rootEntity;
            }
            else
            {
                yield return obj;
            }
        }
    }
}
