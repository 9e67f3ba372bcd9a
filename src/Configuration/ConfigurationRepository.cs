namespace FendaVia.Em2s.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.Contracts;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Http;
    using Microsoft.Data.SqlClient;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Options;
    using NetTopologySuite.Geometries;
    using FendaVia.Em2s.Data;
    using FendaVia.Em2s.Data.Sql;
    using FendaVia.Em2s.Diagnostics;
    using FendaVia.Em2s.Entities;
    using Lordetro.Em2s.Bus;
    using Contract = System.Diagnostics.Contracts.ContractReboot;

    /// <summary>
    /// Implements the <see cref="IConfigurationRepository"/> interface adding additional capabilities and capabilities.
    /// </summary>
    /// <remarks>
    /// All methods of this class are thread-safe as long as the method <see cref="Dispose"/> is not invoked.
    /// </remarks>
    public sealed class ConfigurationRepository : IConfigurationRepository
    {
        /// <summary>Name of the connection string associated with the sql configuration repository.</summary>
        private const string ConnectionStringName = "ConfigurationRepository";

        /// <summary>The <see cref="System.Diagnostics.TraceSource"/> used by this class.</summary>
        private static readonly TraceSource traceSource = TraceSourceExtensions.Create<ConfigurationRepository>();

        /// <summary>
        /// Passed to each entity returned by Get through EndCreation, so read entities can reach
        /// this repository.
        /// </summary>
        private readonly DefaultEntityConfigurationContext configurationContext;
        private readonly IEntityExtensionService entityExtensionService;
        private readonly IConfigurationApplication application;
        private readonly IConfigurationRepositoryLogger logger;
        private readonly ITimeService timeService;
        private readonly IConfigurationVersionManager configurationVersionManager;
        private readonly ConfigurationVersion version;
        private readonly IInternalEventBus eventBus;
        private readonly IEntityAdditionalInformationProvider entityAdditionalInformationProvider;
        /// <summary>
        /// Computed once in the constructor. It decides whether event payloads carry deep clones or
        /// the tracked instances themselves.
        /// </summary>
        private readonly bool cloneEntitiesEmittedByEvents;
        /// <summary>
        /// One entry per entity id, holding the first operation recorded for that id in this unit
        /// of work. The log is cleared after each SaveChanges.
        /// </summary>
        private IDictionary<Guid, EntityOperationLog> operations;
        private ObjectRepository innerRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationRepository"/> class.
        /// </summary>
        /// <param name="application">The main application instance.</param>
        /// <param name="version">Configuration version this repository is handling.</param>
        /// <param name="fromAutoConfiguration">
        /// Value indicating whether this instance is being created during the automatic configuration process.
        /// </param>
        /// <param name="user">
        /// The operations performed by this instance will be associated to the specified user.
        /// If <see langword="null"/> the user will be found by using the <see cref="IConfigurationUserIdentityProvider"/>
        /// </param>
        /// <param name="serviceProvider">
        /// The service provider, used to resolver <see cref="IConfigurationUserIdentityProvider"/> if any.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="application"/> or <paramref name="version"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="version"/> is not associated with an identifier.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// The connection string for the data is not found in the specified <paramref name="application"/>.
        /// </exception>
        public ConfigurationRepository(IConfigurationApplication application, ConfigurationVersion version, bool fromAutoConfiguration = false, ConfigurationUser user = null, IServiceProvider serviceProvider = null)
        {
            ValidationHelper.IsNotNull(application, "application");
            ValidationHelper.IsNotNull(version, "version");
            // The version id feeds the object repository context below, so it must be a valid
            // identifier.
            ValidationHelper.IsValidId(version.Id, "Id");

            // This check runs before any field is assigned, so a missing connection string fails
            // before the instance is built.
            string connectionString = application.TryGetService<IConfiguration>().GetConnectionStringWithDefaultFallback(ConnectionStringName);
            if (connectionString == null)
            {
                throw new InvalidOperationException(StringHelper.FormatCurrentCulture(ConfigurationResources.NoConnectionString, ConnectionStringName));
            }

            this.application = application;
            this.timeService = this.application.GetService<ITimeService>();
            this.configurationVersionManager = this.application.GetService<IConfigurationVersionManager>();
            this.entityExtensionService = this.application.GetService<IEntityExtensionService>();
            this.entityAdditionalInformationProvider = this.application.TryGetService<IEntityAdditionalInformationProvider>();

            // The version below is the minimum version of SQL Server that supports .net geographic data types (SqlGeography and SqlGeometry).
            // More specific:
            //    - SQL Server 2008 introduced the .NET geographic data types are supported but they were limited to an older version of the type system (SQL_RUNTIME_VERSION_VERSION_SQL_2005).
            //      This type system did not support CircularString introduced by SQL Server 2012, hence the underlying connection must support ad higher version of SQL Server.
            // ADO.NET determines server's type system based on TypeSystemVersion keyword from connection string.
            // Hence we need to set the keyword value appropriately so that .NET takes the correct System type system and instantiates it.
            var connectionStringBuilder = new SqlConnectionStringBuilder(connectionString);
            // Only the builder copy changes. The configured connection string itself is left as it
            // is.
            connectionStringBuilder.TypeSystemVersion = "SQL Server 2012";
            this.version = version;
            this.logger = application.TryGetService<IConfigurationRepositoryLogger>();
            this.eventBus = application.TryGetService<IInternalEventBus>();
            var httpContextAccessor = application.TryGetService<IHttpContextAccessor>();
            this.operations = new Dictionary<Guid, EntityOperationLog>();

            IConfigurationUserIdentityProvider identityProvider;
            // An explicit service provider takes precedence over the application's services when
            // resolving the identity provider. Both paths fall back to the default provider built
            // on the HTTP context accessor.
            if (serviceProvider == null)
            {
                identityProvider = this.application.TryGetService<IConfigurationUserIdentityProvider>() ?? new DefaultConfigurationUserIdentityProvider(httpContextAccessor);
            }
            else
            {
                identityProvider = serviceProvider.GetService<IConfigurationUserIdentityProvider>() ?? new DefaultConfigurationUserIdentityProvider(httpContextAccessor);
            }

            // A closed version gets no user because it cannot be edited. For an open version, an
            // explicit user takes precedence over the identity provider's user.
            ObjectRepositoryContext context = ObjectRepositoryContext.CreateConfigurationContext(
                version.Id,
                version.PreviousId,
                ConfigurationPersistableObjectVisitorContext.Instance,
                version.IsClosed ? null : (user ?? identityProvider.GetUser()),
                fromAutoConfiguration);

            var repositoryProviderFactory = new SqlObjectRepositoryProviderFactory(SqlClientFactory.Instance, connectionStringBuilder.ToString());
            this.innerRepository = new ObjectRepository(repositoryProviderFactory, context);
            this.configurationContext = new DefaultEntityConfigurationContext(this);

            // Cloning is on only when the cache is both enabled and shared. In that case, event
            // subscribers receive copies rather than the repository's own instances.
            cloneEntitiesEmittedByEvents = application
                .GetService<IOptions<CacheOptions>>().Value is
                CacheOptions
                {
                    EnableCache: true,
                    Shared: true
                };
        }

        internal static TraceSource TraceSource
        {
            get { return traceSource; }
        }

        /// <inheritdoc/>
        public IEntityBase CreateEntity(CreateEntityObjectCriteria criteria)
        {
            // This can return an uninitialized instance whose constructor never ran, so the Create
            // call below is what initializes it.
            var entity = (EntityBase)ReflectionHelper.InstantiateOrGetUninitialized(criteria.EntityType);
            IConfigurationRepositoryEntityCreationContext entityCreationContextFactory = this.application.GetService<IConfigurationRepositoryEntityCreationContextFactory>().Create(this);
            if (criteria.ParentId.HasValue)
            {
                // The parent is read through Get, so it goes through the same completion steps as
                // any other read entity.
                entity.Parent = this.Get(criteria.ParentId.Value);
            }

            if (!string.IsNullOrEmpty(criteria.EntityName))
            {
                entity.Name = criteria.EntityName;
            }

            // Attached properties are completed before Create, so the creation step can already
            // see them.
            this.entityExtensionService.CompleteAttachedProperties(new[] { entity });

            IEntityCreationContext entityCreationContext = entityCreationContextFactory.CreateContext(entity);
            entity.Create(entityCreationContext);
            entity.SetServiceProvider(this.application);

            return entity;
        }

        /// <inheritdoc/>
        public void Add(IEntityBase entity)
        {
            ValidationHelper.IsNotNull(entity, "entity");
            if (this.version.IsClosed)
            {
                throw new InvalidOperationException(ConfigurationResources.CantEditClosedVersion);
            }

            // Extensions are applied before tracking, so the inner repository stores the extended
            // entity.
            this.entityExtensionService.ExtendEntities(this, [entity]);

            this.innerRepository.Add(entity);
            // Only the first operation for an id is kept. An entity added and then updated stays
            // logged as Added, so the Update adds nothing to the log.
            if (!this.operations.ContainsKey(entity.Id))
            {
                this.operations.Add(entity.Id, new EntityOperationLog(ConfigurationEntityOperationType.Added, (EntityBase)entity));
            }
        }

        /// <inheritdoc/>
        public void Update(IEntityBase entity)
        {
            ValidationHelper.IsNotNull(entity, "entity");
            if (this.version.IsClosed)
            {
                throw new InvalidOperationException(ConfigurationResources.CantEditClosedVersion);
            }

            this.entityExtensionService.ExtendEntities(this, [entity]);

            this.innerRepository.Update(entity);
            // An entity already logged as Added or Deleted keeps that entry, so it gets no Updated
            // callbacks or events.
            if (!this.operations.ContainsKey(entity.Id))
            {
                this.operations.Add(entity.Id, new EntityOperationLog(ConfigurationEntityOperationType.Updated, (EntityBase)entity));
            }
        }

        /// <inheritdoc/>
        public void DeleteAll()
        {
            if (this.version.IsClosed)
            {
                throw new InvalidOperationException(ConfigurationResources.CantEditClosedVersion);
            }

            // Deletes run concurrently on the inner repository. These deletions are not written to
            // the operation log, so no delete callbacks, events or log entries follow for them.
            Parallel.ForEach(
                this.innerRepository.Find(new ObjectCriteria()),
                @object => this.innerRepository.Delete(@object));
        }

        /// <inheritdoc/>
        public void Delete(EntityBase entity)
        {
            ValidationHelper.IsNotNull(entity, "entity");
            ValidationHelper.IsValidId(entity.Id, "Id");

            if (this.version.IsClosed)
            {
                throw new InvalidOperationException(ConfigurationResources.CantEditClosedVersion);
            }

            // NOTE: Deleting attached entities before the actual entity.
            //       This is important in order to allow the ObjectRepository to properly handle objects
            //       that refers to other objects in a not containment way:
            //          first object a is deleted
            //          then object b that have a non-up containment relation with a, is deleted
            this.DeleteAttachedEntities(entity);

            try
            {
                // Deleting an untracked entity makes the inner repository throw. The error is
                // rethrown with the entity's id and name.
                this.innerRepository.Delete(entity);
            }
            catch (ObjectTrackerException ex)
            {
                throw new ConfigurationRepositoryException(StringHelper.FormatCurrentCulture(ConfigurationResources.ConfigurationRepositoryFailureDeletingUntrackedEntity, entity.Id, entity.Name), ex);
            }

            // An entity added earlier in the same unit of work keeps its Added entry. Its Delete
            // callback and deleted event therefore never run.
            if (!this.operations.ContainsKey(entity.Id))
            {
                this.operations.Add(entity.Id, new EntityOperationLog(ConfigurationEntityOperationType.Deleted, entity));
            }
        }

        /// <inheritdoc/>
        public void SaveChanges(ConfigurationRepositorySaveChangesOptions options)
        {
            ValidationHelper.IsNotNull(options, "options");

            if (this.version.IsClosed)
            {
                throw new InvalidOperationException(ConfigurationResources.CantEditClosedVersion);
            }

            // Progress must not be null, because it is reported to before any other step.
            IProgress progress = options.Progress;

            // Preparing repository changes.
            progress.Report(0, ConfigurationUIResources.ApplyChanges);
            // The aggregator splits progress between the entity saving step and the repository
            // write.
            var mainProgressAggregator = new ProgressAggregator(options.Progress);

            // Saving entities preparing for repository.
            this.ExecuteEntitySavingCallback(options, mainProgressAggregator);

            // Deleting entities preparing for repository.
            this.ExecuteEntityDeleteCallback(options);

            // Saving entities.
            IProgress repositoryProgress = mainProgressAggregator.CreateSubProgress();
            var repositorySaveChangesOptions = new ObjectRepositorySaveChangesOptions() { Progress = repositoryProgress };
            // Entity Save and Delete callbacks have already run at this point, so any changes they
            // made are included in this write.
            var result = this.innerRepository.SaveChanges(repositorySaveChangesOptions);

            // The version timestamp, saved callbacks and events happen only when the write changed
            // something. Operation logging below happens either way.
            if (result.HasChanges)
            {
                var lastChangesTime = this.timeService.GetCurrentUtcTime();
                this.version.LastChangesTime = lastChangesTime;
                this.configurationVersionManager.Update(this.version);

                // Saved callbacks follow the repository's processing order, not the order in which
                // operations were recorded.
                this.ExecuteEntitySavedCallback(result.EntitiesProcessOrder, options);

                // Publish to entities event bus messages related to database modifications.
                this.PublishEntitiesOperationEvent();
            }

            if (this.logger != null)
            {
                // Logging runs after publishing, so an exception from the event bus leaves these
                // operations unlogged and the log uncleared.
                this.operations.Values.ForEach(operation => this.logger.LogOperation(operation.Type, operation.Entity));
            }

            // Clean up operations after save changes
            this.operations.Clear();
        }

        private EntitiesCreatedInfo GetEntityCreatedFrom(EntityBase[] entityBases)
        {
            return new EntitiesCreatedInfo(this.ToEventInfo(entityBases));
        }

        private EntitiesDeletedInfo GetEntityDeletedFrom(EntityBase[] entityBases)
        {
            return new EntitiesDeletedInfo(this.ToEventInfo(entityBases));
        }

        private EntitiesUpdatedInfo GetEntityUpdatedFrom(EntityBase[] entityBases)
        {
            return new EntitiesUpdatedInfo(this.ToEventInfo(entityBases));
        }

        /// <summary>
        /// With cloning on, each entity is deep cloned with its internal references preserved.
        /// </summary>
        private EntityEventInfo[] ToEventInfo(IEnumerable<EntityBase> entityBases)
        {
            return entityBases
                .Select(e => (new EntityEventInfo(this.cloneEntitiesEmittedByEvents ? EntityCloner.DeepCloneByPreservingReferences(e) : e)))
                .ToArray();
        }

        private void ExecuteEntitySavedCallback(
            IEnumerable<Guid> entitiesProcessOrder,
            ConfigurationRepositorySaveChangesOptions options)
        {
            // Ids are unique because the log is keyed by id, so ToDictionary cannot hit a
            // duplicate key.
            var entitiesToNotify = this
                .operations
                .Values
                .Where(operation => operation.Type is ConfigurationEntityOperationType.Added or ConfigurationEntityOperationType.Updated)
                .ToDictionary(c => c.Entity.Id);

            if (!entitiesToNotify.Any())
            {
                return;
            }

            var context = new EntitySavedContext(this.application);

            // Ids in the processing order that are not Added or Updated entries in the log are
            // skipped.
            foreach (var entityId in entitiesProcessOrder)
            {
                if (entitiesToNotify.TryGetValue(entityId, out var operationLog))
                {
                    var entity = operationLog.Entity;
                    entity.OnSaved(context);

                    if (operationLog.Type is ConfigurationEntityOperationType.Added) // update is checked previously
                    {
                        options.OnEntityAdded(entity);
                    }
                    else
                    {
                        options.OnEntityUpdated(entity);
                    }
                }
            }
        }

        private void ExecuteEntitySavingCallback(ConfigurationRepositorySaveChangesOptions options, ProgressAggregator progressAggregator)
        {
            // Reporting this value after the loop marks the saving sub-progress as complete.
            const int TotalProgress = 1;

            EntityOperationLog[] operationsToSave = this
                .operations
                .Values
                .Where(operation => operation.Type is ConfigurationEntityOperationType.Added or ConfigurationEntityOperationType.Updated)
                .ToArray();

            if (operationsToSave.Length == 0)
            {
                return;
            }

            IConfigurationRepositoryEntitySavingContext contextFactory;
            // A context supplied by the caller replaces the one from the application's factory.
            if (options.Context != null)
            {
                contextFactory = options.Context;
            }
            else
            {
                contextFactory = this.application.GetService<IConfigurationRepositoryEntitySavingContextFactory>().Create(this);
            }

            IProgress progress = progressAggregator.CreateSubProgress();
            progress.Report(0, ConfigurationUIResources.SavingEntities);

            // Progress is reported as index over count. With 4 entities the loop reports 0/4 up to
            // 3/4, and the final report after the loop reaches completion.
            for (int i = 0; i < operationsToSave.Length; i++)
            {
                EntityOperationLog operation = operationsToSave[i];
                EntityBase entity = operation.Entity;
                IEntitySavingContext entitySaveContext = contextFactory.CreateContext(entity, this);
                entity.Save(entitySaveContext);

                // Every saved entity must implement IAttachableEntity, because the cast throws
                // otherwise.
                foreach (var attachedProperty in ((IAttachableEntity)entity).AttachedProperties)
                {
                    attachedProperty.Save(entitySaveContext);
                }

                // Save of attached properties may have changed progress
                // so we do not rely on aggregation.
                progress.Report(i, operationsToSave.Length);
            }

            progress.Report(TotalProgress);
        }

        private void ExecuteEntityDeleteCallback(ConfigurationRepositorySaveChangesOptions options)
        {
            // Delete callbacks run before the repository write, while the entities are still
            // tracked.
            EntityOperationLog[] operationsToDelete = this.operations.Values.Where(operation => operation.Type == ConfigurationEntityOperationType.Deleted).ToArray();
            if (operationsToDelete.Length == 0)
            {
                return;
            }

            var context = new EntityDeletionContext(this.application);
            foreach (EntityOperationLog operation in operationsToDelete)
            {
                EntityBase entity = operation.Entity;
                entity.Delete(context);
                options.OnEntityDeleted(entity);
            }
        }

        private void PublishEntitiesOperationEvent()
        {
            if (this.eventBus is not null)
            {
                // The async publishing is run synchronously, so SaveChanges returns only after all
                // events have been awaited.
                AsyncHelper.RunSynchronously(async () =>
                {
                    // Entity Created event
                    var createdEntities = this.operations.Values.Where(o => o.Type == ConfigurationEntityOperationType.Added).Select(o => o.Entity).ToArray();
                    if (createdEntities.Length != 0)
                    {
                        await this.eventBus.PublishAndWaitAsync<IEntitiesCreated>(GetEntityCreatedFrom(createdEntities));
                    }

                    // Entity Deleted event
                    var deletedEntities = this.operations.Values.Where(o => o.Type == ConfigurationEntityOperationType.Deleted).Select(o => o.Entity).ToArray();
                    if (deletedEntities.Length != 0)
                    {
                        await this.eventBus.PublishAndWaitAsync<IEntitiesDeleted>(GetEntityDeletedFrom(deletedEntities));
                    }

                    // Entity Updated event
                    var updatedEntities = this.operations.Values.Where(o => o.Type == ConfigurationEntityOperationType.Updated).Select(o => o.Entity).ToArray();
                    if (updatedEntities.Length != 0)
                    {
                        await this.eventBus.PublishAndWaitAsync<IEntitiesUpdated>(GetEntityUpdatedFrom(updatedEntities));
                    }
                });
            }
        }

        /// <inheritdoc/>
        public IEntityBase[] Get(ObjectCriteria criteria)
        {
            Contract.Requires<ArgumentNullException>(criteria != null);

            // Every object found must be an EntityBase, because Cast throws otherwise.
            EntityBase[] result = this.innerRepository.Find(criteria).Cast<EntityBase>().ToArray();
            foreach (var entity in result)
            {
                // EndCreation runs before the service provider is set on each entity.
                entity.EndCreation(this.configurationContext);

                // Setting service provider automatically completes attached properties that were not injected.
                entity.SetServiceProvider(this.application);
            }

            this.entityExtensionService.CompleteAttachedProperties(result);
            this.entityAdditionalInformationProvider?.CompleteAdditionalInformation(this, criteria, result);
            return result;
        }

        /// <inheritdoc/>
        public TEntity ApplyCurrentValues<TEntity>(TEntity entity) where TEntity : EntityBase
        {
            Contract.Requires<ArgumentNullException>(entity != null);
            // Reads through Get are allowed on a closed version. This method and the change
            // methods are the ones that are blocked.
            if (this.version.IsClosed)
            {
                throw new InvalidOperationException(ConfigurationResources.CantEditClosedVersion);
            }

            return this.innerRepository.ApplyCurrentValues(entity);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.operations = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Pairs an entity with the first operation recorded for it in the current unit of work.
        /// </summary>
        private sealed class EntityOperationLog
        {
            private readonly ConfigurationEntityOperationType type;
            private readonly EntityBase entity;

            public EntityOperationLog(ConfigurationEntityOperationType type, EntityBase entity)
            {
                this.type = type;
                this.entity = entity;
            }

#pragma warning disable SA1201 // Elements should appear in the correct order
            public ConfigurationEntityOperationType Type => this.type;

            public EntityBase Entity => this.entity;
#pragma warning restore SA1201 // Elements should appear in the correct order
        }

        /// <summary>
        /// Implements <see cref="IEntityConfigurationContext"/>.
        /// </summary>
        private sealed class DefaultEntityConfigurationContext : IEntityConfigurationContext
        {
            private IConfigurationRepository repository;

            /// <summary>
            /// Initializes a new instance of the <see cref="DefaultEntityConfigurationContext"/> class.
            /// </summary>
            /// <param name="repository">The repository associated with the context.</param>
            /// <exception cref="ArgumentNullException"><paramref name="repository"/> is <see langword="null"/>.</exception>
            public DefaultEntityConfigurationContext(IConfigurationRepository repository)
            {
                ValidationHelper.IsNotNull(repository, "repository");

                this.repository = repository;
            }

            /// <inheritdoc/>
            public IConfigurationRepository Repository
            {
                get { return this.repository; }
            }
        }
    }
}
