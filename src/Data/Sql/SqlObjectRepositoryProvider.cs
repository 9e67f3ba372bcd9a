/*
 * Loads and saves object graphs through one database connection, which the constructor opens and
 * keeps until Dispose. A read runs several queries in turn. GetObjects builds one row per object
 * and attaches each non-root row to its root, FillProperties adds the properties, and two optional
 * passes add owner paths and parent names to entity references; only the roots are then returned
 * and deserialized. A write serializes the object, has SqlObjectComparer diff it against the
 * stored row, and runs the resulting commands in a transaction that starts with the first write
 * and is shared by every later command and query. Commit makes the writes durable, while Dispose
 * without Commit rolls them back.
 */
using System.Data;
using JetBrains.Annotations;
using FendaVia.Em2s.Collections;
using System.Data.Common;
using FendaVia.Em2s.Data;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Em2s.Data.Sql;

internal sealed class SqlObjectRepositoryProvider : IObjectRepositoryProvider, IDisposable
{
    /// <summary>
    /// Column ordinals read from the parent-name query in FillParentNameForEntityReferences.
    /// </summary>
    private const int EntityReferenceIdIndex = 0;
    private const int NameIndex = 1;

    private readonly DbProviderFactory databaseProviderFactory;
    private readonly SqlObjectSerializer serializer;
    private readonly SqlObjectRepositoryProviderContext context;

    /// <summary>
    /// Opened in the constructor and set to null by Dispose; CheckObjectState treats null as
    /// disposed.
    /// </summary>
    private DbConnection connection;
    /// <summary>
    /// Null until the first Add, Update or Delete, and null again after Commit or Dispose. Every
    /// query also attaches it, so reads see this provider's uncommitted writes.
    /// </summary>
    private DbTransaction currentTransaction;

    /// <summary>
    /// The connection is opened here rather than lazily, so a database that cannot be reached fails
    /// at construction instead of at the first query.
    /// </summary>
    [UsedImplicitly]
    public SqlObjectRepositoryProvider(DbProviderFactory databaseProviderFactory, SqlObjectRepositoryProviderContext context, string connectionString)
    {
        ValidationHelper.IsNotNull(databaseProviderFactory, "databaseProviderFactory");
        ValidationHelper.IsNotNullOrWhiteSpace(connectionString, "connectionString");
        ValidationHelper.IsNotNull(context, "context");

        this.databaseProviderFactory = databaseProviderFactory;
        this.context = context;

        // The same serializer turns objects into rows for writes and rows back into objects for
        // reads.
        this.serializer = new SqlObjectSerializer(context.RepositoryContext);

        this.connection = this.databaseProviderFactory.CreateConnection();
        this.connection.ConnectionString = connectionString;
        this.connection.Open();
    }

    /// <summary>
    /// When Conflicted is true, the search is first narrowed to the ids returned by the conflict
    /// query, and an empty result returns an empty array without running the object query. The
    /// loaded rows are then filtered, deserialized with the same criteria and sorted by Id, so the
    /// order does not depend on the order the database returns rows.
    /// </summary>
    public IObjectBase[] Find(ObjectCriteria criteria)
    {
        ValidationHelper.IsNotNull(criteria, "criteria");

        if (criteria.Conflicted == true)
        {
            // The conflicted ids are added to a criteria built from the caller's one, which then
            // replaces criteria for the rest of the method.
            var clonedCriteria = new ObjectCriteria(criteria);
            // GetConflictedObjectsIds is lazy and is enumerated only once, so this flag records
            // whether it yielded anything.
            bool atLeastOne = false;
            foreach (var conflictedObjectId in GetConflictedObjectsIds(criteria))
            {
                atLeastOne = true;
                clonedCriteria.ObjectIds.Add(conflictedObjectId);
            }

            if (!atLeastOne)
            {
                return [];
            }

            criteria = clonedCriteria;
        }

        // The filter passes every row unless Conflicted is exactly true.
        IEnumerable<SqlObjectRow> objects = FindObjectsRow(criteria)
            .Where(@object => FilterConflictedEntities(@object, criteria.Conflicted, criteria.FromAutoConfiguration));

        return
            objects.Select(@object => this.serializer.Deserialize(@object, criteria))
                .OrderBy(@object => @object.Id)
                .ToArray();
    }

    /// <summary>
    /// This is an iterator, so the command and reader stay open while the caller enumerates and are
    /// disposed when enumeration ends. Only column 0 is read, as a Guid.
    /// </summary>
    private IEnumerable<Guid> GetConflictedObjectsIds(ObjectCriteria criteria)
    {
        using (var command = SqlSelectConflictedObjectOfUserQueryBuilder.Build(criteria, this.databaseProviderFactory, context))
        {
            command.Connection = this.connection;
            command.CommandTimeout = this.connection.ConnectionTimeout;
            command.Transaction = this.currentTransaction;
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    yield return reader.GetGuid(0);
                }
            }
        }
    }

    /// <summary>
    /// Accepts a row when the row itself, any of its properties, or any inner object (checked
    /// recursively) is conflicted with a FromAutoConfig equal to the requested flag, where a null
    /// flag counts as false. Example: criteria Conflicted=true and FromAutoConfiguration=null give
    /// fromAutoConfig=false. A row with Conflicted=true and FromAutoConfig=true fails the first
    /// test and passes only if one of its properties or inner objects is conflicted with
    /// FromAutoConfig false.
    /// </summary>
    private bool FilterConflictedEntities(SqlObjectRow sqlObjectRow, bool? criteriaConflicted, bool? criteriaFromAutoConfiguration)
    {
        if (criteriaConflicted != true)
        {
            return true;
        }

        bool fromAutoConfig = criteriaFromAutoConfiguration.GetValueOrDefault();
        if (sqlObjectRow.Conflicted == true && sqlObjectRow.FromAutoConfig == fromAutoConfig)
        {
            return true;
        }

        if (sqlObjectRow.Properties.Any(p => p.Value.Conflicted == true && p.Value.FromAutoConfig == fromAutoConfig))
        {
            return true;
        }

        // The recursive call passes true so the early return at the top cannot accept every inner
        // object unconditionally.
        if (sqlObjectRow.InnerObjects.Any(obj => FilterConflictedEntities(obj, true, criteriaFromAutoConfiguration)))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Diffs the serialized object against no original; Delete makes the mirrored call with no new
    /// object.
    /// </summary>
    public void Add(IObjectBase @object)
    {
        ValidationHelper.IsNotNull(@object, "object");

        // The transaction is started before any command runs so that all of them join it; nothing
        // persists until Commit.
        this.CreateTransactionIfNeeded();

        var commands = SqlObjectComparer.GetDifferences(this.serializer.Serialize(@object), null, context.CommandBuilder);
        this.Execute(commands);
    }

    /// <summary>
    /// Reads the stored row through Get inside the same transaction and throws
    /// ObjectNotFoundException when it is absent. The diff commands run first, followed by the
    /// three conflict-resolution commands for the object's id.
    /// </summary>
    public void Update(IObjectBase @object)
    {
        ValidationHelper.IsNotNull(@object, "object");

        this.CreateTransactionIfNeeded();

        var newObject = this.serializer.Serialize(@object);
        var originalObject = this.Get(@object.Id);
        if (originalObject == null)
        {
            throw new ObjectNotFoundException(StringHelper.FormatCurrentCulture(SqlResources.ObjectForUpdateNotFound, @object.Id, context.RepositoryContext.ConfigurationVersionId));
        }

        var differies = SqlObjectComparer.GetDifferences(newObject, originalObject, context.CommandBuilder);

        // ToArray enumerates the lazy ResolveConflicts here. Execute then requires every command,
        // the three conflict commands included, to report at least one affected row.
        var commands = differies.Concat(this.ResolveConflicts(this.databaseProviderFactory, newObject.Id, context.RepositoryContext)).ToArray();

        this.Execute(commands);
    }

    public void Delete(IObjectBase @object)
    {
        ValidationHelper.IsNotNull(@object, "object");

        this.CreateTransactionIfNeeded();

        // Loads the stored row so the diff can cover all of its stored parts; a missing object
        // throws instead of doing nothing.
        var originalObject = this.Get(@object.Id);
        if (originalObject == null)
        {
            throw new ObjectNotFoundException(StringHelper.FormatCurrentCulture(SqlResources.ObjectForDeletionNotFound, @object.Id, context.RepositoryContext.ConfigurationVersionId));
        }

        var commands = SqlObjectComparer.GetDifferences(null, originalObject, context.CommandBuilder);

        this.Execute(commands);
    }

    /// <summary>
    /// Throws ObjectDisposedException after Dispose and does nothing when no write is pending.
    /// After a commit, the next write starts a new transaction.
    /// </summary>
    public void Commit()
    {
        this.CheckObjectState();

        if (this.currentTransaction != null)
        {
            this.currentTransaction.Commit();
            this.currentTransaction.Dispose();
            this.currentTransaction = null;
        }
    }

    /// <summary>
    /// Rolls back any uncommitted writes before closing the connection. A second call finds both
    /// fields null and does nothing.
    /// </summary>
    public void Dispose()
    {
        if (this.currentTransaction != null)
        {
            this.currentTransaction.Rollback();
            this.currentTransaction.Dispose();
            this.currentTransaction = null;
        }

        if (this.connection != null)
        {
            this.connection.Dispose();
            this.connection = null;
        }
    }

    private void CreateTransactionIfNeeded()
    {
        if (this.currentTransaction == null)
        {
            this.currentTransaction = this.connection.BeginTransaction();
        }
    }

    private void CheckObjectState()
    {
        if (this.connection == null)
        {
            throw new ObjectDisposedException(this.GetType().FullName);
        }
    }

    /// <summary>
    /// Returns null when no root row matches; SingleOrDefault throws if more than one does.
    /// </summary>
    private SqlObjectRow Get(Guid id)
    {
        var criteria = new ObjectCriteria();
        criteria.ObjectIds.Add(id);
        return FindObjectsRow(criteria).SingleOrDefault();
    }

    /// <summary>
    /// The property and entity-reference queries run only when at least one object row came back,
    /// and they reuse the same criteria. Only root rows are returned, and inner objects are reached
    /// through InnerObjects. The Where is lazy over the dictionary values.
    /// </summary>
    private IEnumerable<SqlObjectRow> FindObjectsRow(ObjectCriteria criteria)
    {
        var objects = GetObjects(criteria);

        if (objects.Count > 0)
        {
            FillProperties(criteria, objects);

            if (criteria.IncludeEntityReferencesOwnerPath)
            {
                FillOwnerPathForEntityReferences(criteria, objects);
            }

            if (criteria.IncludeEntityReferencesParentName)
            {
                FillParentNameForEntityReferences(criteria, objects);
            }
        }

        return objects.Values.Where(@object => @object.IsRoot);
    }

    /// <summary>
    /// Runs the commands in array order under the current transaction and throws
    /// InvalidOperationException, naming the command type, at the first one that reports fewer than
    /// one row. Commands that already ran are not undone here; they stay in the transaction until
    /// Commit or a rollback in Dispose.
    /// </summary>
    private void Execute(ISqlObjectRepositoryPersistanceCommand[] commands)
    {
        foreach (var command in commands)
        {
            if (command.Execute(this.currentTransaction) < 1)
            {
                throw new InvalidOperationException(StringHelper.FormatCurrentCulture(SqlResources.CommandExecutionError, command.GetType().Name));
            }
        }
    }

    /// <summary>
    /// The result is keyed by Id, and Add throws on a duplicate id. Non-root rows are grouped by
    /// RootId while reading and attached only after the reader is done, so a root may be read after
    /// its inner objects, but it must be present in the result or the indexer throws. Example: rows
    /// A (root A), B (root A) and C (root A) give A.InnerObjects = [B, C]; the result holds A, B
    /// and C, and FindObjectsRow returns only A.
    /// </summary>
    private IDictionary<Guid, SqlObjectRow> GetObjects(ObjectCriteria criteria)
    {
        IDictionary<Guid, SqlObjectRow> result = new Dictionary<Guid, SqlObjectRow>();
        IDictionary<Guid, ICollection<SqlObjectRow>> innerObjects = new Dictionary<Guid, ICollection<SqlObjectRow>>();

        using (DbCommand command = SqlSelectObjectQueryBuilder.Build(criteria, this.databaseProviderFactory, this.context))
        {
            command.Connection = this.connection;
            command.CommandTimeout = this.connection.ConnectionTimeout;
            command.Transaction = this.currentTransaction;

            using (var reader = command.ExecuteReader())
            {
                SqlObjectRow current;
                while (reader.Read())
                {
                    current = SqlObjectRowMapper.ToObject(reader);

                    result.Add(current.Id, current);

                    if (!current.IsRoot)
                    {
                        ICollection<SqlObjectRow> rootInnerObjects;
                        if (!innerObjects.TryGetValue(current.RootId, out rootInnerObjects))
                        {
                            rootInnerObjects = new List<SqlObjectRow>();
                            innerObjects.Add(current.RootId, rootInnerObjects);
                        }
                        rootInnerObjects.Add(current);
                    }
                }
            }
        }

        foreach (var pair in innerObjects)
        {
            // Inner objects are attached flat to their root, not nested under intermediate
            // parents.
            result[pair.Key].InnerObjects.AddRange(pair.Value);
        }

        return result;
    }

    /// <summary>
    /// Groups consecutive reader rows by owning object id (column 11) and property name (column 0),
    /// and turns each group into one SqlPropertyRow. The query must return rows of the same
    /// property next to each other, or that property is split into several. Example: rows (X,"a"),
    /// (X,"a"), (X,"b"), (Y,"a") give X.a built from two rows, then X.b and Y.a.
    /// </summary>
    private void FillProperties(ObjectCriteria criteria, IDictionary<Guid, SqlObjectRow> objects)
    {
        using (DbCommand command = SqlSelectPropertyQueryBuilder.Build(criteria, this.databaseProviderFactory, this.context))
        {
            command.Connection = this.connection;
            command.CommandTimeout = this.connection.ConnectionTimeout;
            command.Transaction = this.currentTransaction;
            using (var reader = command.ExecuteReader())
            {
                if (reader.Read())
                {
                    var propertyMapper = new SqlPropertyRowMapper(criteria);
                    // A single buffer, sized to the column count, is reused for every group and
                    // cleared after each flush.
                    var properties = new SqlRowArray(reader.FieldCount);
                    SqlPropertyRow property;

                    var currentId = reader.GetGuid(11);
                    var currentName = reader.GetString(0);
                    properties.Add().Fill(reader);

                    while (reader.Read())
                    {
                        Guid id = reader.GetGuid(11);
                        string name = reader.GetString(0);

                        // A change in either the id or the name ends the current group, so equal
                        // names on different objects stay separate.
                        if (id != currentId || name != currentName)
                        {
                            property = propertyMapper.ToProperty(properties, objects);
                            // Throws if the owning id was not loaded by GetObjects.
                            objects[currentId].Properties.Add(property);
                            properties.Clear();
                            currentName = name;
                            currentId = id;
                        }

                        properties.Add().Fill(reader);
                    }

                    // Flushes the last group, which the loop never reaches.
                    property = propertyMapper.ToProperty(properties, objects);
                    objects[currentId].Properties.Add(property);
                }
            }
        }
    }

    /// <summary>
    /// Reader rows are grouped by consecutive entity-reference id (column 0), and the name segments
    /// (column 1) are gathered in reader order and appended to OwnerPath of every loaded reference
    /// with that id. Unlike the parent-name pass, the lookup here uses the indexer, so an id that
    /// is not among the loaded references throws KeyNotFoundException.
    /// </summary>
    private void FillOwnerPathForEntityReferences(ObjectCriteria criteria, IDictionary<Guid, SqlObjectRow> objects)
    {
        using (DbCommand command = SqlSelectOwnerPathQueryBuilder.Build(criteria, this.databaseProviderFactory, this.context))
        {
            command.Connection = this.connection;
            command.CommandTimeout = this.connection.ConnectionTimeout;
            command.Transaction = this.currentTransaction;
            using (var reader = command.ExecuteReader())
            {
                if (reader.Read())
                {
                    // References that share an id are grouped, because the same target can be
                    // referenced from several properties or objects.
                    var entityReferencesById = objects
                        .Values
                        .SelectMany(@object => @object.EntityReferences)
                        .GroupBy(entityReference => entityReference.Id)
                        .ToDictionary(group => group.Key, group => group.ToArray());

                    Guid currentId = reader.GetGuid(0);
                    List<string> ownerPath = new List<string>();
                    ownerPath.Add(reader.GetString(1));

                    while (reader.Read())
                    {
                        Guid id = reader.GetGuid(0);
                        if (id != currentId)
                        {
                            foreach (var entityReference in entityReferencesById[currentId])
                            {
                                entityReference.OwnerPath.AddRange(ownerPath);
                            }

                            currentId = id;
                            // The list is cleared only after its entries have been added to every
                            // reference of the previous id.
                            ownerPath.Clear();
                        }

                        ownerPath.Add(reader.GetString(1));
                    }

                    // Applies the path of the last id, which the loop never flushes.
                    foreach (var entityReference in entityReferencesById[currentId])
                    {
                        entityReference.OwnerPath.AddRange(ownerPath);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns without querying when no loaded object has entity references, and otherwise passes
    /// the distinct reference ids to the query builder. Result ids that match no loaded reference
    /// are skipped, and if an id appears twice, the later row's name wins.
    /// </summary>
    private void FillParentNameForEntityReferences(ObjectCriteria criteria, IDictionary<Guid, SqlObjectRow> objects)
    {
        var entityReferencesById = objects
            .Values
            .SelectMany(@object => @object.EntityReferences)
            .GroupBy(entityReference => entityReference.Id)
            .ToDictionary(group => group.Key, group => group.ToArray());

        if (entityReferencesById.Count == 0)
        {
            return;
        }

        using (DbCommand command = SqlSelectParentNameQueryBuilder.Build(criteria, entityReferencesById.Keys.ToArray(), this.databaseProviderFactory, this.context))
        {
            command.Connection = this.connection;
            command.CommandTimeout = this.connection.ConnectionTimeout;
            command.Transaction = this.currentTransaction;
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var id = reader.GetGuid(EntityReferenceIdIndex);
                    SqlPropertyEntityReferenceValue[] entityReferences;
                    if (entityReferencesById.TryGetValue(id, out entityReferences))
                    {
                        var parentName = reader.GetString(NameIndex);

                        foreach (var entityReference in entityReferences)
                        {
                            entityReference.ParentName = parentName;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// A lazy sequence of three conflict-resolution commands in fixed order. Its context parameter
    /// hides the field of the same name.
    /// </summary>
    private IEnumerable<ISqlObjectRepositoryPersistanceCommand> ResolveConflicts(DbProviderFactory providerFactory, Guid objectId, ObjectRepositoryContext context)
    {
        yield return SqlObjectUpdateConflictCommand.Create(providerFactory, objectId, context);
        yield return SqlPropertyUpdateConflictCommand.Create(providerFactory, objectId, context);
        yield return SqlPropertyUpdateConflictOfInnerObjectsCommand.Create(providerFactory, objectId, context);
    }
}
