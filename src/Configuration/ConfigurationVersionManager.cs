/*
 * Manages configuration versions: it creates a new open version after the latest closed one,
 * reopens or closes the latest one, deletes the open one, and validates, auto-configures, exports
 * and imports the entities of a version. Version records are kept in a repository resolved from a
 * private service scope and mirrored in a shared ConfigurationVersionCache; most public methods
 * first call InitializeCacheIfNeeded, which fills that cache from the repository on first use, and
 * then read versions from the cache. The open, or current, version is the one whose EndDate is
 * null. ValidateCurrent runs AutoConfigureCore first and reuses the entity set it loaded, then
 * runs the injected validators, a per-entity check and a time-series cycle check, and writes the
 * new timestamps back through Update. A nested browser flattens the validation results into
 * distinct problems so they can be logged.
 */
namespace FendaVia.Em2s.Configuration;

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Claims;
using System.Text;
using System.Xml.XPath;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using NetTopologySuite.Geometries;

using Nito.AsyncEx;

using FendaVia.Em2s.Data;
using FendaVia.Em2s.Diagnostics;
using FendaVia.Em2s.TimeSeries;

using Lordetro.Em2s;

using static System.Linq.Enumerable;
using Contract = System.Diagnostics.Contracts.ContractReboot;

/// <summary>
/// Gère les versions d'une configuration.
/// </summary>
public sealed class ConfigurationVersionManager : IConfigurationVersionManager, IDisposable
{
    /// <summary>
    /// L'application de configuration.
    /// </summary>
    private readonly IConfigurationApplication application;

    /// <summary>
    /// L'usine de création de dépôts.
    /// </summary>
    private readonly IConfigurationRepositoriesFactory repositoriesFactory;

    /// <summary>
    /// Les objets validateurs de version de configuration.
    /// </summary>
    private readonly IConfigurationVersionValidator[] validators;

    /// <summary>
    /// Le dépôt des versions de configuration.
    /// </summary>
    private readonly IConfigurationVersionRepository repository;

    /// <summary>
    /// Le journal de l'audit d'opération sur les versions de configuration.
    /// </summary>
    private readonly IConfigurationVersionManagerLogger logger;

    /// <summary>
    /// Les objets permettant de configurer automatiquement les artères liant les entités au sein d'une configuration.
    /// </summary>
    private readonly IConfigurationVersionAutoConfigurator[] autoConfigurators;

#pragma warning disable SA1311 // Static readonly fields should begin with upper-case letter
    /// <summary>
    /// Operational logger for progress and diagnostic messages, separate from the optional audit
    /// logger held in logger.
    /// </summary>
    private readonly ILogger<ConfigurationVersionManager> log;
#pragma warning restore SA1311 // Static readonly fields should begin with upper-case letter

    private readonly ITimeService timeService;
    private readonly IConfigurationUserIdentityProvider configurationUserIdentityProvider;
    /// <summary>
    /// Read from the configuration application rather than from the constructor's provider; its
    /// EnableCache and Shared flags decide whether AutoConfigureCore loads entities at all.
    /// </summary>
    private readonly IOptions<CacheOptions> cacheOptions;
    /// <summary>
    /// Shared version cache that this manager fills lazily; Create and DeleteCurrent keep it in
    /// step through AddVersion and DeleteVersion, and other changes are written to the version
    /// objects it returns.
    /// </summary>
    private readonly ConfigurationVersionCache versionsCache;

    /// <summary>
    /// Scope created in the constructor and disposed in Dispose, so the version repository resolved
    /// from it lives exactly as long as this manager.
    /// </summary>
    private readonly IServiceScope scope;
    /// <summary>
    /// Set by Dispose; every public method except Dispose checks it first and throws
    /// ObjectDisposedException once it is true.
    /// </summary>
    private bool disposed;

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationVersionManager"/> class.
    /// </summary>
    /// <param name="serviceProvider">The service provider.</param>
    public ConfigurationVersionManager(IServiceProvider serviceProvider)
    {
        ValidationHelper.IsNotNull(serviceProvider, nameof(serviceProvider));

        application = serviceProvider.GetRequiredService<IConfigurationApplication>();
        repositoriesFactory = application.RepositoriesFactory;
        versionsCache = serviceProvider.GetRequiredService<ConfigurationVersionCache>();
        // Tries an array registration first, then any IEnumerable registration copied into an
        // array, and falls back to an empty array, so validators is never null and ValidateCurrent
        // can rely on Length.
        validators = serviceProvider.GetService<IConfigurationVersionValidator[]>()

            ?? serviceProvider.GetService<IEnumerable<IConfigurationVersionValidator>>()?.ToArray()

            ?? ([]);
        log = serviceProvider.GetRequiredService<ILogger<ConfigurationVersionManager>>();
        // Optional service resolved with GetService, so it may be null; every audit call below
        // uses the null-conditional operator.
        logger = serviceProvider.GetService<IConfigurationVersionManagerLogger>();
        // Same three-step resolution as for validators, so autoConfigurators is never null and an
        // empty array simply means no auto-configurator runs.
        autoConfigurators = serviceProvider.GetService<IConfigurationVersionAutoConfigurator[]>()

            ?? serviceProvider.GetService<IEnumerable<IConfigurationVersionAutoConfigurator>>()?.ToArray()

            ?? ([]);
        timeService = serviceProvider.GetRequiredService<ITimeService>();
        configurationUserIdentityProvider = serviceProvider.GetRequiredService<IConfigurationUserIdentityProvider>();
        // Taken from the configuration application's services, not from the provider passed to
        // this constructor.
        cacheOptions = application.GetService<IOptions<CacheOptions>>();

        scope = serviceProvider.CreateScope();
        // The repository comes from the scope's provider, so scoped services it depends on are
        // shared with this manager for its whole lifetime.
        repository = scope.ServiceProvider.GetRequiredService<IConfigurationVersionRepository>();
    }

    /// <summary>
    /// Used for debugging/troubleshooting or testing purposes only.
    /// Disables version's cache usage on <see cref="ConfigurationVersionManager.Get(ConfigurationVersionCriteria)"/>
    /// so that version's getter must always query database to retrieve the latest versions.
    /// </summary>
    internal static bool DisableCache { get; set; } = false;

    /// <inheritdoc/>
    public void Create(ConfigurationVersion version)
    {
        ObjectDisposedException.ThrowIf(disposed, this);

        ValidationHelper.IsNotNull(version, nameof(version));
        // Only unsaved versions are accepted; the Id is assigned below from the value returned by
        // repository.Add.
        Contract.Requires<ArgumentException>(version.IsNew);

        // The cache must be filled before the latest version is looked up, otherwise an empty
        // cache would make this look like the first version.
        this.InitializeCacheIfNeeded();

        // The latest version is the one with the highest Id, whatever its dates.
        ConfigurationVersion? latestVersion = this.versionsCache.GetAllVersions().OrderByDescending(v => v.Id).FirstOrDefault();
        int? previousId;
        bool saveAllEntitiesRequired;

        // With no existing version the new one has no predecessor and starts without a pending
        // full re-save.
        if (latestVersion is null)
        {
            previousId = null;
            saveAllEntitiesRequired = false;
        }
        else
        {
            // Only a closed latest version can be followed by a new one; this keeps at most one
            // version with a null EndDate, which GetCurrent relies on because SingleOrDefault
            // throws when two match.
            if (latestVersion.EndDate is null)
            {
                throw new InvalidOperationException(
                    ConfigurationResources.CannotCreateVersion);
            }

            previousId = latestVersion.Id;
            // The pending full re-save flag is carried forward so a re-save still owed by the
            // predecessor is not lost.
            saveAllEntitiesRequired = latestVersion.SaveAllEntitiesRequired;
        }

        // LastChangesTime and LastAutoConfigurationTime both start at StartDate, and
        // LastValidationTime is null; with StartDate T, the AutoConfigureCore guard T > T is
        // false, so the first auto-configuration of the new version always runs.
        var additionalInfo = new ConfigurationVersionAdditionalInfo
        {
            EndDate = version.EndDate,
            Description = version.Description,
            LastChangesTime = version.StartDate,
            LastAutoConfigurationTime = version.StartDate,
            LastValidationTime = null,
            SaveAllEntitiesRequired = saveAllEntitiesRequired,
        };

        // A null Id lets the repository assign it; previousId links the new record to the latest
        // version.
        var versionInfo = new ConfigurationVersionInfo(null, previousId, version.Name, version.StartDate, additionalInfo);

        // The persisted values are copied back onto the caller's object so the instance put in the
        // cache matches what was stored.
        version.Id = repository.Add(versionInfo);
        version.LastChangesTime = additionalInfo.LastChangesTime;
        version.LastAutoConfigurationTime = additionalInfo.LastAutoConfigurationTime;
        version.LastValidationTime = additionalInfo.LastValidationTime;
        version.SaveAllEntitiesRequired = additionalInfo.SaveAllEntitiesRequired;

        if (latestVersion is not null)
        {
            // Mirrors the previousId already stored in the repository record.
            version.PreviousId = latestVersion.Id;
        }

        // Added to the cache only after the repository insert has succeeded.
        versionsCache.AddVersion(version);

        this.log.LogInformation(ConfigurationResources.ConfigurationVersionManagerCreateExecuting, version.Name, version.Id);

        this.logger?.LogOperation(ConfigurationVersionOperationType.Added, version);
    }

    /// <inheritdoc/>
    public void DeleteCurrent()
    {
        ObjectDisposedException.ThrowIf(disposed, this);

        // A defined user identity switches this method from deleting the version to discarding
        // that user's own changes.
        var userId = this.configurationUserIdentityProvider.GetUser();

        // For a defined user the version itself is kept: only that user's modifications are reset
        // in the repository, the repository cache manager, when one is registered, resets that
        // user's view of the current version, and the method returns.
        if (userId?.IsDefined ?? false)
        {
            this.repository.ResetUserModifications(userId);
            this.application.TryGetService<IConfigurationRepositoryCacheManager>()?.ResetUserVersion(new ConfigurationRepositoryCacheWarmContext(this.GetCurrent()!, userId));
            return;
        }

        // From here on the shared current version is deleted, which needs the cache filled from
        // the repository.
        this.InitializeCacheIfNeeded();

        ConfigurationVersion? version = this.GetCurrent();

        if (version is null)
        {
            throw new ConfigurationVersionNotFoundException(ConfigurationResources.NoCurrentVersion);
        }

        // A version linked to simulations cannot be deleted.
        if (version.IsLinkedToSimulations)
        {
            throw new InvalidOperationException(
                ConfigurationResources.VersionAssociatedSimulations);
        }

        this.log.LogInformation(ConfigurationResources.ConfigurationVersionManagerDeleteExecuting, version.Name, version.Id);

        // The repository record goes first, then the cache entry, so the cache never drops a
        // version whose delete has failed.
        this.repository.Delete(version.Id);
        this.versionsCache.DeleteVersion(version.Id);

        this.log.LogInformation(ConfigurationResources.ConfigurationVersionManagerDeleteExecuted, version.Name, version.Id);

        this.logger?.LogOperation(ConfigurationVersionOperationType.Deleted, version);
    }

    /// <inheritdoc/>
    public ConfigurationVersion[] Get(ConfigurationVersionCriteria criteria)
    {
        ObjectDisposedException.ThrowIf(disposed, this);

        ValidationHelper.IsNotNull(criteria, nameof(criteria));

        // DisableCache is used for debugging/troubleshooting or testing purposes only,
        // and should not be used in production.
        // It disables the version's cache usage when getting versions,
        // to allow getter to be forced to query the database to retrieve the latest versions.
        if (DisableCache)
        {
            // Clearing empties the cache, and the InitializeCacheIfNeeded call below sees it empty
            // and reloads every version from the repository.
            this.versionsCache.ClearCache();
        }

        this.InitializeCacheIfNeeded();

        // A snapshot array is taken so the filter below runs over a fixed list.
        IEnumerable<ConfigurationVersion> versions =
            this.versionsCache.GetAllVersions().ToArray();

        // Without a VersionId every cached version is returned; with VersionId 3 the result holds
        // only the versions whose Id is 3, possibly none.
        if (criteria.VersionId is not null)
        {
            versions = versions.Where(version => version.Id == criteria.VersionId.Value);
        }

        return versions.ToArray();
    }

    /// <inheritdoc/>
    public ConfigurationVersion? GetCurrent()
    {
        ObjectDisposedException.ThrowIf(disposed, this);

        this.InitializeCacheIfNeeded();

        // Returns null when every version is closed or there are none, and SingleOrDefault throws
        // if more than one version is open.
        return this.versionsCache.GetAllVersions().SingleOrDefault(v => v.EndDate is null);
    }

    /// <inheritdoc/>
    public ConfigurationVersion OpenLast()
    {
        ObjectDisposedException.ThrowIf(disposed, this);

        this.InitializeCacheIfNeeded();

        // Only the latest version, by highest Id, can be reopened.
        ConfigurationVersion? version = this.versionsCache.GetAllVersions().OrderBy(v => v.Id).LastOrDefault();

        // Covers two cases with one check: no version at all, where version is null, and a latest
        // version that is still open; both raise not found.
        if (version?.EndDate is null)
        {
            throw new ConfigurationVersionNotFoundException(ConfigurationResources.NoClosedVersionFound);
        }

        // A version linked to simulations cannot be reopened.
        if (version.IsLinkedToSimulations)
        {
            throw new InvalidOperationException(
                ConfigurationResources.UnableOpenVersionWhichContainsSimulation);
        }

        // Clearing EndDate reopens the version; every other field is written back unchanged.
        var additionalInfo = new ConfigurationVersionAdditionalInfo()
        {
            EndDate = null,
            Description = version.Description,
            LastChangesTime = version.LastChangesTime,
            LastAutoConfigurationTime = version.LastAutoConfigurationTime,
            LastValidationTime = version.LastValidationTime,
            SaveAllEntitiesRequired = version.SaveAllEntitiesRequired,
        };

        var versionInfo =
            new ConfigurationVersionInfo(version.Id, version.PreviousId, version.Name, version.StartDate, additionalInfo);

        this.repository.Update(versionInfo);

        // Set on the returned object only after the repository update has succeeded.
        version.EndDate = null;

        return version;
    }

    /// <inheritdoc/>
    public ConfigurationVersionValidationResults? CloseCurrent(ConfigurationVersionClosingOptions options)
    {
        ObjectDisposedException.ThrowIf(disposed, this);

        ValidationHelper.IsNotNull(options, nameof(options));

        this.InitializeCacheIfNeeded();

        // ForceValidation maps to Force, which makes ValidateCurrent ignore its up-to-date check.
        var validationOptions = new ConfigurationVersionValidationOptions
        {
            Progress = options.Progress,
            DisableAutoConfiguration = options.DisableAutoConfiguration,
            Force = options.ForceValidation,
        };

        ConfigurationVersionValidationResults? validationResults = null;

        // Unless skipped, validation, which also auto-configures unless DisableAutoConfiguration
        // is set, runs first, and any error ends the call with the results while the version stays
        // open.
        if (!options.SkipValidation)
        {
            validationResults = this.ValidateCurrent(validationOptions);

            if (validationResults.HasErrors)
            {
                return validationResults;
            }
        }

        // The open version is read again from the cache after validation, which may have updated
        // its timestamps.
        ConfigurationVersion version = this.versionsCache.GetAllVersions().SingleOrDefault(v => v.EndDate is null)!;

        // When validation is skipped both timestamps are set equal to LastChangesTime, which
        // satisfies the >= comparisons in ValidateCurrent's up-to-date check.
        if (options.SkipValidation)
        {
            version.LastAutoConfigurationTime = version.LastChangesTime;
            version.LastValidationTime = version.LastChangesTime;
        }

        var configurationUser = this.configurationUserIdentityProvider.GetUser();
        // The user's version is closed in the repository before the version record itself gets its
        // end date.
        this.repository.CloseUserVersion(configurationUser);

        var additionalInfo = new ConfigurationVersionAdditionalInfo
        {
            EndDate = this.timeService.GetCurrentUtcTime().AddTicks(1),
            Description = version.Description,
            LastChangesTime = version.LastChangesTime,
            LastAutoConfigurationTime = version.LastAutoConfigurationTime,
            LastValidationTime = version.LastValidationTime,
            SaveAllEntitiesRequired = version.SaveAllEntitiesRequired,
            UserId = configurationUser,
        };

        var versionInfo =
            new ConfigurationVersionInfo(version.Id, version.PreviousId, version.Name, version.StartDate, additionalInfo);

        this.repository.Update(versionInfo);

        // The in-memory end date is set from the value that was just persisted.
        version.EndDate = versionInfo.EndDate;

        this.log.LogInformation(ConfigurationResources.ConfigurationVersionManagerCloseExecuted, version.Name, version.Id);

        this.logger?.LogOperation(ConfigurationVersionOperationType.Closed, version);

        // Null when validation was skipped, otherwise the results, which have no errors at this
        // point.
        return validationResults;
    }

    /// <inheritdoc/>
    public void Update(ConfigurationVersion version)
    {
        ObjectDisposedException.ThrowIf(disposed, this);

        ValidationHelper.IsNotNull(version, nameof(version));
        // A version that has never been saved cannot be updated; Create must be used for it.
        ValidationHelper.IsFalse<InvalidOperationException>(version.IsNew, nameof(version.IsNew));

        this.InitializeCacheIfNeeded();

        // Existence is checked against the cache, not the repository.
        if (this.versionsCache.GetVersion(version.Id) is null)
        {
            throw new ConfigurationVersionNotFoundException(
                StringHelper.FormatCurrentCulture(ConfigurationResources.ConfigurationVersionDoesNotExist, version.Id));
        }

        // Every mutable field is rewritten from the object, so the caller's instance fully
        // replaces the stored record.
        var additionalInfo = new ConfigurationVersionAdditionalInfo
        {
            EndDate = version.EndDate,
            Description = version.Description,
            LastChangesTime = version.LastChangesTime,
            LastAutoConfigurationTime = version.LastAutoConfigurationTime,
            LastValidationTime = version.LastValidationTime,
            SaveAllEntitiesRequired = version.SaveAllEntitiesRequired,
        };

        var versionInfo =
            new ConfigurationVersionInfo(version.Id, version.PreviousId, version.Name, version.StartDate, additionalInfo);

        this.repository.Update(versionInfo);

        this.logger?.LogOperation(ConfigurationVersionOperationType.Updated, version);
    }

    /// <inheritdoc/>
    public ConfigurationVersionValidationResults ValidateCurrent(ConfigurationVersionValidationOptions options)
    {
        ObjectDisposedException.ThrowIf(disposed, this);

        ValidationHelper.IsNotNull(options, nameof(options));

        ConfigurationVersion? version = this.GetCurrent();

        if (version is null)
        {
            throw new ConfigurationVersionNotFoundException(ConfigurationResources.NoCurrentVersion);
        }

        // The first sub-progress, autoConfigurationProgress, is later split for the validation
        // steps, and the second, created inside the AutoConfigureCore call, reports
        // auto-configuration.
        var aggregator = new ProgressAggregator(options.Progress);
        IProgress autoConfigurationProgress = aggregator.CreateSubProgress();

        // AutoConfigureCore returns the entity set it loaded, or null when it skipped or did not
        // load entities; a null here means the entities are loaded below.
        var entitySetOrNull = options.DisableAutoConfiguration
            ? null
            : this.AutoConfigureCore(
                new AutoConfigurationOptions { Progress = aggregator.CreateSubProgress() },
                version);

        // Validation is skipped unless forced when it is newer than both the last
        // auto-configuration and the last change; for example changes at 10:00, auto-configuration
        // at 10:05 and validation at 10:06 skip, while a change at 10:07 runs it again. Because
        // auto-configuration ran just above, a successful run there moves
        // LastAutoConfigurationTime forward and forces a new validation.
        if (!options.Force
            && version.LastValidationTime is not null
            && version.LastValidationTime >= version.LastAutoConfigurationTime
            && version.LastValidationTime >= version.LastChangesTime)
        {
            this.log.LogInformation(ConfigurationResources.ConfigurationVersionManagerValidationAlreadyPerformed, version.Name);

            options.Progress.Report(1);

            // An empty result has no errors and leaves the version's timestamps untouched.
            return new ConfigurationVersionValidationResults([], []);
        }

        this.log.LogInformation(ConfigurationResources.ConfigurationVersionManagerValidationExecuting, version.Name, version.Id);

        // Three sub-progresses for validators, entities and time series, plus a fourth for loading
        // only when entities still need loading.
        var entitiesAggregator = new ProgressAggregator(autoConfigurationProgress);
        IProgress validatorsProgress = entitiesAggregator.CreateSubProgress();
        IProgress entitiesProgress = entitiesAggregator.CreateSubProgress();
        IProgress timeSeriesProgress = entitiesAggregator.CreateSubProgress();

        if (entitySetOrNull is null)
        {
            IProgress entitiesLoadingProgress = entitiesAggregator.CreateSubProgress();
            this.log.LogDebug(ConfigurationResources.ConfigurationVersionManagerEntitiesLoading, version.Name, version.Id);
            entitiesLoadingProgress.Report(0, ConfigurationUIResources.LoadingEntities);
            // The repository is disposed once the entities have been read, and the set keeps the
            // loaded entities.
            using (var repository = this.repositoriesFactory.CreateConfigurationRepository(version))
            {
                // OfType keeps only EntityBase instances from everything the repository returns.
                entitySetOrNull = new ReadOnlyEntitySet(
                    repository.Get(new ObjectCriteria()).OfType<EntityBase>(),
                    this.application.GetService<ConfigurationApplicationConfiguration>());
            }

            this.log.LogDebug(ConfigurationResources.ConfigurationVersionManagerEntitiesLoaded, version.Name, version.Id);

            entitiesLoadingProgress.Report(1);
        }

        var validationErrors = new List<ObjectValidationError>();

        // Each validator gets its own sub-progress and context, and their errors are gathered in
        // validator order; with no validators the step is simply reported complete so the
        // aggregate can reach 1.
        if (this.validators.Length > 0)
        {
            IReadOnlyList<IProgress> subValidatorProgresses = new ProgressAggregator(validatorsProgress).CreateSubProgress(this.validators.Length);

            for (int validatorIndex = 0; validatorIndex < this.validators.Length; validatorIndex++)
            {
                // The localized name goes into the logs, while the unlocalized name is what the
                // progress report receives.
                string validatorDisplayName =
                    this.validators[validatorIndex].GetType().GetDisplayName().GetValue(CultureInfo.InstalledUICulture);

                string validatorDisplayNameUnlocalized =
                    this.validators[validatorIndex].GetType().GetDisplayName();

                this.log.LogDebug(ConfigurationResources.ConfigurationVersionManagerValidationValidatorExecuting, validatorDisplayName, this.validators[validatorIndex].GetType().Name);

                subValidatorProgresses[validatorIndex].Report(0, validatorDisplayNameUnlocalized);

                var context = new ConfigurationVersionValidationContext(this.application, entitySetOrNull, subValidatorProgresses[validatorIndex]);

                // The validator reports problems by adding to context.Errors, which are gathered
                // right after it returns.
                this.validators[validatorIndex].Validate(context);

                validationErrors.AddRange(context.Errors);

                this.log.LogDebug(ConfigurationResources.ConfigurationVersionManagerValidationValidatorExecuted, validatorDisplayName, this.validators[validatorIndex].GetType().Name);

                subValidatorProgresses[validatorIndex].Report(1);
            }
        }
        else
        {
            validatorsProgress.Report(1);
        }

        this.log.LogDebug(ConfigurationResources.ConfigurationVersionManagerValidationEntitiesExecuting, version.Name, version.Id);

        entitiesProgress.Report(0, ConfigurationUIResources.ValidatingAllEntities);

        var validationResultsList = new List<ObjectValidationResults>();

        // Each entity is validated against the whole set; progress is reported as index over
        // count, so the entity at index 2 of 10 reports 2 of 10.
        for (int entityIndex = 0; entityIndex < entitySetOrNull.Count; entityIndex++)
        {
            entitiesProgress.Report(entityIndex, entitySetOrNull.Count);

            var entity = entitySetOrNull[entityIndex];

            var results = new ObjectValidationResults(
                entity,
                ConfigurationObjectValidationVisitor.ValidateVersionContext(
                    entity,
                    entity.Name,
                    entitySetOrNull,
                    this.application).Errors);

            // Entities with neither errors nor warnings are left out of the results.
            if (results.HasErrors || results.HasWarnings)
            { validationResultsList.Add(results); }
        }

        this.log.LogDebug(ConfigurationResources.ConfigurationVersionManagerValidationEntitiesExecuted, version.Name, version.Id);

        entitiesProgress.Report(1);

        // The dependency-cycle check runs only when no entity has errors; errors from the
        // validators do not block it.
        if (validationResultsList.All(result => !result.HasErrors))
        {
            this.log.LogDebug(ConfigurationResources.ConfigurationVersionManagerValidationTimeSeriesDependencyExecuting, version.Name, version.Id);

            timeSeriesProgress.Report(0, ConfigurationUIResources.ValidatingTimeSeriesCycleDependencies);
            // Embedded entities are flattened in so time series held inside other entities are
            // part of the graph.
            foreach (var timeSeriesDependencyCycle in TimeSeriesDependencyGraph.FindCycles(ObjectHelper.FlattenEmbeddedEntities(entitySetOrNull, ConfigurationPersistableObjectVisitorContext.Instance).OfType<EntityBase>().ToArray()))
            {
                var objectValidationError =
                    new ObjectValidationError(
                        ObjectValidationErrorType.Error,
                        StringHelper.FormatCurrentCulture(
                            TimeSeriesResources.TimeSeriesDependencyCycleFound,
                            timeSeriesDependencyCycle.Path));

                // Each cycle is reported as one error attached to the first time series of that
                // cycle.
                validationResultsList.Add(new ObjectValidationResults(timeSeriesDependencyCycle.TimeSeries[0], [objectValidationError]));
            }

            this.log.LogDebug(ConfigurationResources.ConfigurationVersionManagerValidationTimeSeriesDependencyExecuted, version.Name, version.Id);
        }

        var result = new ConfigurationVersionValidationResults(validationResultsList, validationErrors);

        // Any error clears LastValidationTime, so the next call can never take the up-to-date
        // shortcut; otherwise the current UTC time is recorded.
        if (result.HasErrors)
        {
            version.LastValidationTime = null;
        }
        else
        {
            var currentTime = this.timeService.GetCurrentUtcTime();
            version.LastValidationTime = currentTime;
        }

        // Persists the new validation time together with every other field of the version.
        this.Update(version);

        this.log.LogInformation(ConfigurationResources.ConfigurationVersionManagerValidationExecuted, version.Name, version.Id);

        timeSeriesProgress.Report(1);

        // Every distinct problem is written to the log after the timestamps have been saved.
        this.LogValidationErrors(result);

        return result;
    }

    /// <inheritdoc/>
    public ConfigurationVersionExportationResults Export(
        ConfigurationVersion version,
        IConfigurationVersionExporter exporter,
        ConfigurationVersionExportationOptions options)
    {
        ObjectDisposedException.ThrowIf(disposed, this);

        ValidationHelper.IsNotNull(version, nameof(version));
        ValidationHelper.IsNotNull(exporter, nameof(exporter));
        ValidationHelper.IsNotNull(options, nameof(options));
        ValidationHelper.IsFalse<InvalidOperationException>(version.IsNew, nameof(version.IsNew));

        EntityBase[] entities;

        // Entities come from the given version's repository, which need not be the current
        // version.
        using (var repository = this.repositoriesFactory.CreateConfigurationRepository(version))
        {
            entities = repository.Get(new ObjectCriteria()).Cast<EntityBase>().ToArray();
        }

        var context = new ConfigurationVersionExportationContext(this.application, version, entities, options.Progress);
        exporter.Export(context);

        // One entry per runtime entity type with its count; for example three entities of type A
        // and two of type B give two entries.
        return new ConfigurationVersionExportationResults(entities
            .GroupBy(entity => entity.GetType())
            .Select(group => new ConfigurationVersionExportationEntity(group.Key, group.Count())));
    }

    /// <inheritdoc/>
    public ConfigurationVersionImportationChangeSet Import(IConfigurationVersionImporter importer, ConfigurationVersionImportationOptions options)
    {
        ObjectDisposedException.ThrowIf(disposed, this);

        ValidationHelper.IsNotNull(importer, nameof(importer));
        ValidationHelper.IsNotNull(options, nameof(options));

        // Three sub-progresses, in order: the importer, the comparison with the current version,
        // and saving the changes.
        var aggregator = new ProgressAggregator(options.Progress);
        IProgress importerProgress = aggregator.CreateSubProgress();
        IProgress repositoryChangeSetProgress = aggregator.CreateSubProgress();
        IProgress repositorySaveChangesProgress = aggregator.CreateSubProgress();

        // Imports always compare against the open version, so one must exist.
        ConfigurationVersion? currentVersion = this.GetCurrent();

        if (currentVersion is null)
        {
            throw new ConfigurationVersionNotFoundException(ConfigurationResources.NoCurrentVersion);
        }

        var context = new ConfigurationVersionImportationContext(
            this.application,
            importerProgress);
        importer.Import(context);

        ConfigurationVersionImportationResults results = context.CreateResults();

        // When references are missing the import stops, and the message lists the missing
        // references of the first reporting entity only, each on its own "- " line.
        if (results.MissingReferences.Count > 0)
        {
            var messageBuilder = new StringBuilder();
            foreach (var entityReferenceMissing in results.MissingReferences[0].MissingReferences)
            {
                messageBuilder.AppendLine("- {0}", entityReferenceMissing.ToString());
            }

            throw new EntityReferenceNotFoundException(
                StringHelper.FormatCurrentCulture(
                    ConfigurationResources.MissingEntityReferencesFound,
                    results.MissingReferences[0].Entity.Name,
                    messageBuilder.ToString()));
        }

        EntityChangeSet entityChangeSet;

        var comparisonOptions = new ConfigurationComparisonOptions
        {
            Progress = repositoryChangeSetProgress,
        };

        // Types that the import reported with no instances are added to the types the comparison
        // covers.
        comparisonOptions.EntityTypes.AddRange(results.EntityTypesWithNoInstances);

        using (var repository = this.repositoriesFactory.CreateConfigurationRepository(currentVersion))
        {
            // The change set is always computed; it is applied only when ApplyChanges is set, so
            // without it the call returns a preview of the changes.
            entityChangeSet = repository.GetChanges(results.Entities, comparisonOptions);

            if (options.ApplyChanges)
            {
                repository.ApplyChanges(
                    entityChangeSet,
                    new ConfigurationVersionApplyChangesOptions
                    {
                        Progress = repositorySaveChangesProgress,
                    });
            }
        }

        // Reports completion even when the save sub-progress was never used because changes were
        // not applied.
        options.Progress.Report(1);

        return new ConfigurationVersionImportationChangeSet(entityChangeSet, results.Errors);
    }

    /// <inheritdoc/>
    public void AutoConfigure(AutoConfigurationOptions options)
    {
        ObjectDisposedException.ThrowIf(disposed, this);

        ValidationHelper.IsNotNull(options, nameof(options));

        ConfigurationVersion? currentVersion = this.GetCurrent();

        if (currentVersion is null)
        {
            throw new ConfigurationVersionNotFoundException(ConfigurationResources.NoCurrentVersion);
        }

        // The entity set that AutoConfigureCore returns is only needed by ValidateCurrent and is
        // discarded here.
        _ = this.AutoConfigureCore(options, currentVersion);
    }

    /// <inheritdoc/>
    public MultiUser.UserModificationStats GetUserModificationStats()
    {
        ObjectDisposedException.ThrowIf(disposed, this);

        // The identity is passed on as returned, whether or not it is defined.
        var userId = this.configurationUserIdentityProvider.GetUser();
        return this.repository.GetUserModificationStats(userId);
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        // A repeated Dispose returns here, so the scope is disposed only once.
        if (this.disposed)
        {
            return;
        }

        // Disposing the scope also releases the version repository resolved from it.
        this.scope?.Dispose();

        this.disposed = true;
    }

    private ReadOnlyEntitySet? AutoConfigureCore(AutoConfigurationOptions options, ConfigurationVersion currentVersion)
    {
        // A full re-save is required either by the version's own flag or by the caller's option.
        bool saveAllEntities;

        if (currentVersion.SaveAllEntitiesRequired)
        {
            saveAllEntities = true;
        }
        else if (options.ForceSaveAllEntities)
        {
            saveAllEntities = true;
        }
        else
        {
            saveAllEntities = false;
        }

        // Skipped when there is no full re-save, no Force, and the last auto-configuration is
        // strictly later than the last change: 10:05 against 10:00 skips, while equal times, as
        // after Create, run it.
        if (!saveAllEntities && !options.Force && currentVersion.LastAutoConfigurationTime > currentVersion.LastChangesTime)
        {
            this.log.LogInformation(ConfigurationResources.ConfigurationVersionManagerAutoConfigurationAlreadyPerformed, currentVersion.Name);

            options.Progress.Report(1);

            return null;
        }

        this.log.LogInformation(ConfigurationResources.ConfigurationVersionManagerAutoConfigurationExecuting, currentVersion.Name, currentVersion.Id);

        ReadOnlyEntitySet? entities = null;

        // Entities are loaded only when there is work to do; with no full re-save and no
        // auto-configurators null is returned and LastAutoConfigurationTime is not moved.
        if (saveAllEntities || this.autoConfigurators.Length > 0)
        {
            var cacheOption = this.cacheOptions.Value;
            // With an enabled shared cache the whole block is skipped after a warning, entities
            // stays null, and ValidateCurrent then loads the entities itself.
            if (cacheOption != null && cacheOption.EnableCache && cacheOption.Shared)
            {
                this.log.LogWarning("!! Warning !! Auto-configurators are not executed when the shared cache is enabled. " +
                    "Entities are deeply cloned before being passed to the auto-configurators, " +
                    "leading to increased memory usage and potential performance degradation.");
            }
            else
            {
                // Sub-progresses are created in the order loading, auto-configurators, saving
                // changes and then the optional full re-save, although the full re-save runs
                // before the auto-configurators.
                var aggregator = new ProgressAggregator(options.Progress);
                IProgress entitiesLoadingProgress = aggregator.CreateSubProgress();
                var autoConfiguratorAggregator = new ProgressAggregator(aggregator.CreateSubProgress());
                IProgress saveChangesProgress = aggregator.CreateSubProgress();
                IProgress? allEntitiesSavingProgress = saveAllEntities ? aggregator.CreateSubProgress() : null;

                // A repository dedicated to auto-configuration, disposed when the block ends.
                using (var repository = this.repositoriesFactory.CreateConfigurationRepositoryForAutoConfiguration(currentVersion))
                {
                    var configuration = this.application.GetService<ConfigurationApplicationConfiguration>();

                    // Retrieve all entities.
                    this.log.LogDebug(ConfigurationResources.ConfigurationVersionManagerEntitiesLoading, currentVersion.Name, currentVersion.Id);

                    entitiesLoadingProgress.Report(0, ConfigurationUIResources.LoadingEntities);

                    entities = new ReadOnlyEntitySet(
                        repository.Get(new ObjectCriteria()).Cast<EntityBase>(),
                        configuration);

                    this.log.LogDebug(ConfigurationResources.ConfigurationVersionManagerEntitiesLoaded, currentVersion.Name, currentVersion.Id);

                    entitiesLoadingProgress.Report(1);

                    // One saving context serves both the full re-save and the final SaveChanges
                    // through the adapter below.
                    IAutoConfigurationEntitySavingContext savingContext =
                        this.application.GetService<IAutoConfigurationEntitySavingContextFactory>().Create(repository, entities);

                    // When requested, save all objects (and then update them in the repository,
                    // as the entity is actually marshaled on repository).
                    // This may force refreshing internal calculations.
                    if (saveAllEntities)
                    {
                        this.log.LogInformation(ConfigurationResources.ConfigurationVersionManagerSavingAllEntities, currentVersion.Name, currentVersion.Id);

                        allEntitiesSavingProgress!.Report(0, ConfigurationUIResources.SavingEntities);
                        // Each entity saves itself through its own context and is then written
                        // back with repository.Update so the repository sees the result.
                        for (int entityIndex = 0; entityIndex < entities.Count; entityIndex++)
                        {
                            IEntitySavingContext savingEntityContext = savingContext.CreateContext(
                                entities[entityIndex],
                                repository);

                            entities[entityIndex].Save(savingEntityContext);
                            repository.Update(entities[entityIndex]);

                            allEntitiesSavingProgress.Report(entityIndex, entities.Count);
                        }

                        allEntitiesSavingProgress.Report(1);
                        // The flag is cleared in memory only; Update after SaveChanges persists
                        // it, and an exception before then leaves the stored flag set.
                        currentVersion.SaveAllEntitiesRequired = false;

                        this.log.LogInformation(ConfigurationResources.ConfigurationVersionManagerSavedAllEntities, currentVersion.Name, currentVersion.Id);
                    }

                    // Missing singleton entities are created after the full re-save and before the
                    // auto-configurators, so they can see and use them.
                    this.CreateSingletonEntitiesIfNeeded(entities, repository, configuration);

                    // Execute auto-configurators.
                    if (this.autoConfigurators.Length > 0)
                    {
                        cacheOption = this.cacheOptions.Value;
                        if (cacheOption != null && cacheOption.EnableCache && cacheOption.Shared)
                        {
                            this.log.LogWarning("!! Warning !! Auto-configurators are not recommended when the shared cache is enabled. " +
                                "Entities are deeply cloned before being passed to the auto-configurators, " +
                                "leading to increased memory usage and potential performance degradation.");
                        }

                        // One sub-progress per auto-configurator, matched by index.
                        IReadOnlyList<IProgress> subAutoConfiguratorProgresses = autoConfiguratorAggregator.CreateSubProgress(this.autoConfigurators.Length);

                        for (int autoConfiguratorIndex = 0; autoConfiguratorIndex < this.autoConfigurators.Length; autoConfiguratorIndex++)
                        {
                            string autoConfiguratorDisplayName =
                                this.autoConfigurators[autoConfiguratorIndex].GetType().GetDisplayName().GetValue(CultureInfo.InstalledUICulture);

                            string autoConfiguratorDisplayNameUnlocalized =
                                this.autoConfigurators[autoConfiguratorIndex].GetType().GetDisplayName();

                            this.log.LogDebug(ConfigurationResources.ConfigurationVersionManagerAutoConfigurationAutoConfiguratorExecuting, autoConfiguratorDisplayName, this.autoConfigurators[autoConfiguratorIndex].GetType().Name);

                            // Each auto-configurator gets the shared entity set and repository, so
                            // later ones see the changes of earlier ones.
                            var context = new AutoConfigurationVersionContext(this.application, entities, repository, subAutoConfiguratorProgresses[autoConfiguratorIndex]);

                            subAutoConfiguratorProgresses[autoConfiguratorIndex].Report(0, autoConfiguratorDisplayNameUnlocalized);

                            this.autoConfigurators[autoConfiguratorIndex].Configure(context);

                            this.log.LogDebug(ConfigurationResources.ConfigurationVersionManagerAutoConfigurationAutoConfiguratorExecuted, autoConfiguratorDisplayName, this.autoConfigurators[autoConfiguratorIndex].GetType().Name);

                            subAutoConfiguratorProgresses[autoConfiguratorIndex].Report(1);
                        }
                    }

                    // Save all changes.
                    this.log.LogDebug(ConfigurationResources.ConfigurationVersionManagerAutoConfigurationApplyChangesExecuting, currentVersion.Name, currentVersion.Id);

                    saveChangesProgress.Report(0, ConfigurationUIResources.ApplyChanges);

                    var configurationRepositorySaveChangesOptions = new ConfigurationRepositorySaveChangesOptions
                    {
                        Progress = saveChangesProgress,
                        Context = new ConfigurationRepositoryEntitySavingContextAdapter(
                                    savingContext),
                    };

                    // Commits every pending change from the full re-save and the
                    // auto-configurators in one call.
                    repository.SaveChanges(configurationRepositorySaveChangesOptions);

                    // Recorded one tick after the current UTC time and persisted through Update,
                    // which also stores the cleared SaveAllEntitiesRequired flag.
                    DateTime lastAutoConfigurationTime = this.timeService.GetCurrentUtcTime().AddTicks(1);

                    currentVersion.LastAutoConfigurationTime = lastAutoConfigurationTime;
                    this.Update(currentVersion);
                    this.log.LogDebug(ConfigurationResources.ConfigurationVersionManagerAutoConfigurationApplyChangesExecuted, currentVersion.Name, currentVersion.Id);
                }
            }
        }

        this.log.LogInformation(ConfigurationResources.ConfigurationVersionManagerAutoConfigurationExecuted, currentVersion.Name, currentVersion.Id);

        options.Progress.Report(1);

        // The loaded entity set, or null when loading was skipped, lets ValidateCurrent avoid a
        // second load.
        return entities;
    }

    /// <summary>
    /// Crée les entités singletons au sein du dépôt si nécessaire.
    /// </summary>
    /// <param name="entities">Les entités.</param>
    /// <param name="repository">Le dépôt d'entités.</param>
    /// <param name="configuration">La configuration d'application.</param>
    private void CreateSingletonEntitiesIfNeeded(ReadOnlyEntitySet entities, IConfigurationRepository repository, ConfigurationApplicationConfiguration configuration)
    {
        bool commitNeeded = false;

        // For each singleton type with no instance in the set, a new one is created, named and
        // added to both the repository and the set.
        foreach (var type in configuration.SingletonEntityTypes)
        {
            var entity = entities.GetAll(type).FirstOrDefault();
            if (entity is null)
            {
                entity = (EntityBase)ReflectionHelper.Instantiate(type);
                entity.Name = this.GetDefaultEntityName(type);

                repository.Add(entity);
                entities.Add(entity);
                commitNeeded = true;
            }
        }

        // SaveChanges runs at most once, and only when at least one entity was added.
        if (commitNeeded)
        {
            repository.SaveChanges();
        }
    }

    /// <summary>
    /// Retourne le nom par défaut d'une entité.
    /// </summary>
    /// <param name="type">Le type de l'entité.</param>
    /// <returns>Le nom par défaut d'une entité.</returns>
    private string GetDefaultEntityName(Type type)
    {
        // Name sources in order: a non-blank localizable display name, then a non-blank data
        // contract name, then the type's own name; a type with only [DataContract(Name = "X")]
        // gets "X".
        var localizableDisplayNameAttribute = type.GetCustomAttribute<LocalizableDisplayNameAttribute>(true);

        if (localizableDisplayNameAttribute is not null
            && !string.IsNullOrWhiteSpace(localizableDisplayNameAttribute.LocalizableDisplayName))
        {
            return localizableDisplayNameAttribute.LocalizableDisplayName;
        }

        var dataContractAttribute = type.GetCustomAttribute<DataContractAttribute>(true);

        if (dataContractAttribute is not null && !string.IsNullOrWhiteSpace(dataContractAttribute.Name))
        {
            return dataContractAttribute.Name;
        }

        return type.Name;
    }

    private void InitializeCacheIfNeeded()
    {
        // An empty cache is the only reload signal, so when the repository holds no versions it is
        // queried again on every call.
        if (this.versionsCache.GetAllVersions().Any())
        {
            return;
        }

        ConfigurationVersionInfo[] versions = this.repository.Get(new ConfigurationVersionCriteria());

        // Versions are converted and handed to the cache in ascending Id order.
        this.versionsCache.InitializeCache([.. versions.OrderBy(version => version.Id).Select(this.ConvertToConfigurationVersion)]);
    }

    /// <summary>
    /// Records read from the repository are assumed to carry an Id; both dates are marked as UTC
    /// without converting their values.
    /// </summary>
    private ConfigurationVersion ConvertToConfigurationVersion(ConfigurationVersionInfo versionInfo) =>
        new(
            versionInfo.Id!.Value,
            versionInfo.Name,
            DateTime.SpecifyKind(versionInfo.StartDate, DateTimeKind.Utc),
            DateTimeHelper.SpecifyKind(versionInfo.EndDate, DateTimeKind.Utc),
            versionInfo.PreviousId)
        {
            Description = versionInfo.Description,
            LastChangesTime = versionInfo.LastChangesTime,
            LastAutoConfigurationTime = versionInfo.LastAutoConfigurationTime,
            LastValidationTime = versionInfo.LastValidationTime,
            SaveAllEntitiesRequired = versionInfo.SaveAllEntitiesRequired,
            IsLinkedToSimulations = versionInfo.IsLinkedToSimulations,
            UserId = versionInfo.UserId,
        };

    /// <summary>
    /// The browser first collects distinct problems; warnings are logged at Warning level and every
    /// other problem type at Error level.
    /// </summary>
    private void LogValidationErrors(ConfigurationVersionValidationResults configurationVersionValidationResults)
    {
        var configurationVersionValidationResultsBrowser = new ConfigurationVersionValidationResultsBrowser();
        configurationVersionValidationResultsBrowser.Browse(configurationVersionValidationResults);

        foreach (var validationProblem in configurationVersionValidationResultsBrowser.VisitedValidationProblems)
        {
            var messageLogLevel = validationProblem.ValidationErrorType == ObjectValidationErrorType.Warning ? LogLevel.Warning : LogLevel.Error;

            // PropertyValidationProblem derives from ObjectValidationProblem, so it has to be
            // tested first or its property name would not be logged.
            if (validationProblem is PropertyValidationProblem propertyValidationProblem)
            {
                this.log.Log(
                    messageLogLevel,
                    "[Object name = {ObjectName}] [Property Name = {PropertyName}] [Object id = {ObjectId}] => {Message}",
                    propertyValidationProblem.ObjectName,
                    propertyValidationProblem.PropertyName,
                    propertyValidationProblem.ObjectId,
                    propertyValidationProblem.Message);
            }
            else if (validationProblem is ObjectValidationProblem objectValidationProblem)
            {
                this.log.Log(
                    messageLogLevel,
                    "[Object name = {ObjectName}] [Object id = {ObjectId}] => {Message}",
                    objectValidationProblem.ObjectName,
                    objectValidationProblem.ObjectId,
                    objectValidationProblem.Message);
            }
            else
            {
                this.log.Log(
                    messageLogLevel,
                    "{Message}",
                    validationProblem.Message);
            }
        }
    }

    private sealed class ConfigurationVersionValidationResultsBrowser
    {
        /// <summary>
        /// A HashSet so that problems equal under the overridden Equals and GetHashCode are logged
        /// once.
        /// </summary>
        public HashSet<ValidationProblem> VisitedValidationProblems { get; } = [];

        /// <summary>
        /// Version-level errors are visited without an object id, so they become plain problems,
        /// and object results are visited after them.
        /// </summary>
        public void Browse(ConfigurationVersionValidationResults configurationVersionValidationResults)
        {
            configurationVersionValidationResults.Errors.ForEach(error => this.Visit(error));

            configurationVersionValidationResults.ObjectsResults.ForEach(this.Visit);
        }

        /// <summary>
        /// Joins two path parts with a dot and drops a blank part: ("A", "B") gives "A.B" and
        /// (null, "B") gives "B"; when both are blank innerPropertyName is returned as is.
        /// </summary>
        private static string BuildPropertyName(string? basePropertyName, string? innerPropertyName)
        {
            if (string.IsNullOrWhiteSpace(basePropertyName))
            {
                return innerPropertyName!;
            }

            if (string.IsNullOrWhiteSpace(innerPropertyName))
            {
                return basePropertyName;
            }

            return basePropertyName + "." + innerPropertyName;
        }

        /// <summary>
        /// Appends an index to the joined path: ("Parent", "Items", 2) gives "Parent.Items[2]".
        /// </summary>
        private static string BuildPropertyName(string? basePropertyName, string? innerPropertyName, int index)
        {
            return $"{BuildPropertyName(basePropertyName, innerPropertyName)}[{index}]";
        }

        /// <summary>
        /// Picks the most specific problem: an object id plus a non-blank property name gives a
        /// property problem, an id alone an object problem, and anything else a plain problem.
        /// </summary>
        private static ValidationProblem BuildValidationProblem(
            ObjectValidationError objectValidationError,
            Guid? objectId = null,
            string? objectName = null,
            string? propertyName = null)
        {
            if (objectId is not null && !string.IsNullOrWhiteSpace(propertyName))
            {
                return new PropertyValidationProblem(objectValidationError, objectId.Value, objectName!, propertyName);
            }

            if (objectId is not null)
            {
                return new ObjectValidationProblem(objectValidationError, objectId.Value, objectName!);
            }

            return new ValidationProblem(objectValidationError);
        }

        /// <summary>
        /// Results with neither errors nor warnings add nothing.
        /// </summary>
        private void Visit(ObjectValidationResults objectValidationResults)
        {
            if (!objectValidationResults.HasErrors && !objectValidationResults.HasWarnings)
            {
                return;
            }

            objectValidationResults.Errors.ForEach(error =>
                this.Visit(
                    error,
                    objectValidationResults.ObjectId,
                    objectValidationResults.ObjectName));
        }

        /// <summary>
        /// Records a problem for this error, then recurses into inner and collection errors with a
        /// longer property path, so a nested error yields one problem at each level.
        /// </summary>
        private void Visit(ObjectValidationError objectValidationError, Guid? objectId = null, string? objectName = null, string? propertyName = null)
        {
            this.VisitedValidationProblems.Add(
                BuildValidationProblem(
                    objectValidationError,
                    objectId,
                    objectName,
                    propertyName));

            if (objectValidationError is InnerObjectValidationError innerObjectValidationError)
            {
                innerObjectValidationError.Errors.ForEach(error =>
                    this.Visit(
                        error,
                        objectId,
                        objectName,
                        BuildPropertyName(propertyName, innerObjectValidationError.PropertyName)));
            }

            if (objectValidationError is CollectionValidationError collectionValidationError)
            {
                // The index counts collection entries in visit order starting at 0, and each
                // entry's path ends with that position.
                var index = 0;
                collectionValidationError.Errors.ForEach(collectionError =>
                    {
                        this.Visit(
                            collectionError.Error,
                            objectId,
                            objectName,
                            BuildPropertyName(propertyName, collectionValidationError.PropertyName, index));
                        index++;
                    });
            }
        }
    }

    /// <summary>
    /// Two plain problems are equal when their error type and message match.
    /// </summary>
    private class ValidationProblem(ObjectValidationError objectValidationError)
    {
        public ObjectValidationErrorType ValidationErrorType { get; } = objectValidationError.Type;

        public string Message { get; } = objectValidationError.Message;

        public override int GetHashCode() => HashCode.Combine(this.ValidationErrorType, this.Message);

        public override bool Equals(object? obj)
        {
            return obj is ValidationProblem validationProblem
                && this.ValidationErrorType == validationProblem.ValidationErrorType
                && this.Message == validationProblem.Message;
        }
    }

    /// <summary>
    /// Also compares object id and name, so the same message on two objects counts as two problems.
    /// </summary>
    private class ObjectValidationProblem(ObjectValidationError objectValidationError, Guid objectId, string objectName) : ValidationProblem(objectValidationError)
    {
        public Guid ObjectId { get; } = objectId;

        public string ObjectName { get; } = objectName;

        public override int GetHashCode() => HashCode.Combine(this.ValidationErrorType, this.Message, this.ObjectId, this.ObjectName);

        public override bool Equals(object? obj)
        {
            return obj is ObjectValidationProblem objectValidationProblem
                && base.Equals(objectValidationProblem)
                && this.ObjectId == objectValidationProblem.ObjectId
                && this.ObjectName == objectValidationProblem.ObjectName;
        }
    }

    /// <summary>
    /// Also compares the property path, so one message on two properties of the same object is kept
    /// twice.
    /// </summary>
    private class PropertyValidationProblem(ObjectValidationError objectValidationError, Guid objectId, string objectName, string propertyName) : ObjectValidationProblem(objectValidationError, objectId, objectName)
    {
        public string PropertyName { get; } = propertyName;

        public override int GetHashCode() => HashCode.Combine(this.ValidationErrorType, this.Message, this.ObjectId, this.ObjectName, this.PropertyName);

        public override bool Equals(object? obj)
        {
            return obj is PropertyValidationProblem propertyValidationProblem
                && base.Equals(propertyValidationProblem)
                && this.PropertyName == propertyValidationProblem.PropertyName;
        }
    }
}
