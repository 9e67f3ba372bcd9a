namespace FendaVia.Em2s.TimeSeries;

using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Collections;
using Configuration;
using Microsoft.FeatureManagement;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using Execution;
using TimeSeries.ForecastData;

/// <summary>
/// Represents a time series source that provides a default value to a <see cref="TimeSeries{TValue}"/>.
/// </summary>
/// <typeparam name="TValue">The type of the time series values.</typeparam>
[DataContract(Name = "TimeSeriesSourceOf{0}", Namespace = Em2sConstants.Em2sXmlNamespace)]
public abstract class TimeSeriesSource<TValue> : TimeSeriesSource
{
    /// <summary>
    /// Caches the feature switch after the first lookup for the life of this instance; a later
    /// change of the switch is not seen. Null means not yet looked up.
    /// </summary>
    private bool? deferRawSampleSaving;

    /// <summary>
    /// Initializes a new instance of the <see cref="TimeSeriesSource{TValue}" /> class.
    /// </summary>
    protected TimeSeriesSource()
    {
    }

    /// <summary>
    /// Gets or sets the default sample.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesUIResources), nameof(TimeSeriesUIResources.DefaultSample))]
    public TimeSeriesSourceDefaultValue<TValue>? SourceDefaultValue { get; set; }

    /// <summary>
    /// Gets the <see cref="TimeSeries{TValue}"/> associated with this time series source.
    /// </summary>
    /// <remarks>
    /// The relationship owner is <see cref="TimeSeries{TValue}"/>.
    /// </remarks>
    public new TimeSeriesBase<TValue>? TimeSeries
    {
        get => (TimeSeriesBase<TValue>?)base.TimeSeries;

        internal set => base.TimeSeries = value;
    }

    /// <summary>
    /// Saves a data sample in the target time series.
    /// </summary>
    /// <param name="dataSample">A data sample.</param>
    /// <returns>The saved data sample.</returns>
    public SavedDataSample<TValue> SaveDataSample(DataSample<TValue> dataSample)
    {
        ValidationHelper.IsNotNull(dataSample, nameof(dataSample));

        // The list-based overload returns exactly one result per input, so Single holds; with
        // deferred saving it is a missing-value placeholder.
        return this.SaveDataSamples([dataSample]).Single();
    }

    /// <summary>
    /// Saves one or more data samples in the target time series.
    /// </summary>
    /// <param name="dataSamples">A list of data samples.</param>
    /// <returns>The list of saved data samples.</returns>
    public virtual IReadOnlyList<SavedDataSample<TValue>> SaveDataSamples(IReadOnlyList<DataSample<TValue>> dataSamples)
    {
        ValidationHelper.IsNotNull(dataSamples, nameof(dataSamples));

        // Blocks on the async path; calling it from a context that needs the blocked thread to
        // resume an await can deadlock.
        return this.SaveDataSamplesAsync(dataSamples, CancellationToken.None).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Saves a data sample in the target time series.
    /// </summary>
    /// <param name="dataSample">A data sample.</param>
    /// <param name="cancellationToken">A cancellation token to stop the task.</param>
    /// <returns>The saved data sample.</returns>
    public async Task<SavedDataSample<TValue>> SaveDataSampleAsync(DataSample<TValue> dataSample, CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(dataSample, nameof(dataSample));

        var result = await this.SaveDataSamplesAsync([dataSample], cancellationToken).ConfigureAwait(false);

        return result.Single();
    }

    /// <summary>
    /// Saves one or more data samples in the target time series.
    /// </summary>
    /// <param name="dataSamples">A list of data samples.</param>
    /// <param name="cancellationToken">A cancellation token to stop the task.</param>
    /// <returns>The list of saved data samples.</returns>
    public virtual async Task<IReadOnlyList<SavedDataSample<TValue>>> SaveDataSamplesAsync(IReadOnlyList<DataSample<TValue>> dataSamples, CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(dataSamples, nameof(dataSamples));

        if (this.TimeSeries == null)
        {
            throw new InvalidOperationException(TimeSeriesResources.TimeSeriesSourceWithNoTimeSeries);
        }

        // Null store and unloaded store are both rejected with the same message.
        if (this.TimeSeries.EntityStore?.IsLoaded != true)
        {
            throw new InvalidOperationException(TimeSeriesResources.NoSimulationLoaded);
        }

        // An empty list returns before the min and max below, which would throw on an empty
        // sequence.
        if (dataSamples.Count <= 0)
        {
            return [];
        }

        if (!this.ExecuteWorkflowValidation)
        {
            return await this.TimeSeries.SaveDataSamplesAsync(dataSamples, cancellationToken)
                             .ConfigureAwait(false);
        }

        // When the series has dependency sources in the dependency graph, the local validation
        // workflow below is skipped; samples are either queued or saved directly.
        if (this.HasTimeSeriesValidatorsOrGapFillerWithInputDependencies())
        {
            // The switch is read only on this path, so sources whose series has no dependency
            // sources never query the feature manager. Deferred saving returns missing
            // placeholders, so callers must not treat the returned values as stored data.
            var isSamplesSavingDeferred = await this.IsDeferRawSamplesSavingBeforeComputationEnabled().ConfigureAwait(false);
            if (isSamplesSavingDeferred)
            {
                this.TimeSeries.ServiceProviderInternal
                    .GetService<IDeferredSamplesSavingService>()
                    .QueueDeferredObservedSamplesSaving(this.TimeSeries, dataSamples);

                // Placeholder while saving is deferred
                return dataSamples
                       .Select(s => new SavedDataSample<TValue>(s, DataSample<TValue>.CreateMissing(s.Time)))
                       .ToArray();
            }

            return await this.TimeSeries.SaveDataSamplesAsync(dataSamples, cancellationToken)
                             .ConfigureAwait(false);
        }

        // The workflow period spans the earliest to the latest sample time, so unordered input is
        // fine. With samples at 10:00, 08:00 and 09:00, the period is 08:00 to 10:00. It is never
        // computed on an empty list because of the early return above.
        FiniteIntervalTime dataSamplesPeriod = new(dataSamples.Min(ds => ds.Time), dataSamples.Max(ds => ds.Time));

        // EntityStore was checked as loaded above, so it is not null here.
        TimeSeriesDataSamplesValidationWorkflowContext workflowContext = new(this.TimeSeries.EntityStore!);

        // The workflow runs with no input series because this path is only reached when the series
        // has no dependency sources.
        var dataSamplesSaved = this.TimeSeries
                                 .ExecuteWorkflow(
                                     dataSamples,
                                     EmptyInputsTimeSeries.Instance,
                                     dataSamplesPeriod,
                                     new ObservedDataComputeManagerTimeSeriesManager(),
                                     workflowContext,
                                     true)
                                 .ToDictionary(ds => ds.Time, ds => (DataSample<TValue>)ds);

        // Each sample's time must be a key in the workflow result; the indexer throws if the
        // workflow returned no sample for that time. Duplicate times in the input make the
        // dictionary build throw before this point.
        return dataSamples
               .Select(ds => new SavedDataSample<TValue>(ds, dataSamplesSaved[ds.Time]))
               .ToArray();
    }

    /// <summary>
    /// Saves a forecast of data sample in the target time series.
    /// The forecasted time series will contain samples of type <see cref="MeasurementQuality.Forecasted"/> or <see cref="MeasurementQuality.Missing"/>.
    /// </summary>
    /// <param name="forecastDataSamples">A forecast of data samples.</param>
    /// <param name="cancellationToken">A cancellation token to stop the task.</param>
    /// <returns>The list of saved data samples.</returns>
    public virtual async Task<IReadOnlyList<SavedDataSample<TValue>>> SaveForecastDataSamplesAsync(ForecastDataSamples<TValue> forecastDataSamples, CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(forecastDataSamples, nameof(forecastDataSamples));

        if (this.TimeSeries == null)
        {
            throw new InvalidOperationException(TimeSeriesResources.TimeSeriesSourceWithNoTimeSeries);
        }

        if (this.TimeSeries.EntityStore?.IsLoaded != true)
        {
            throw new InvalidOperationException(TimeSeriesResources.NoSimulationLoaded);
        }

        if (forecastDataSamples.DataSamples.Count <= 0)
        {
            return [];
        }

        if (!this.ExecuteWorkflowValidation)
        {
            return await this.TimeSeries.SaveForecastDataSamplesAsync(forecastDataSamples, cancellationToken)
                             .ConfigureAwait(false);
        }

        if (this.HasTimeSeriesValidatorsOrGapFillerWithInputDependencies())
        {
            var isSamplesSavingDeferred = await this.IsDeferRawSamplesSavingBeforeComputationEnabled().ConfigureAwait(false);
            if (isSamplesSavingDeferred)
            {
                this.TimeSeries.ServiceProviderInternal
                    .GetService<IDeferredSamplesSavingService>()
                    .QueueDeferredForecastSamplesSaving(this.TimeSeries, forecastDataSamples);

                // Placeholder while saving is deferred
                return forecastDataSamples.DataSamples
                                          .Select(s => new SavedDataSample<TValue>(s, DataSample<TValue>.CreateMissing(s.Time)))
                                          .ToList();
            }

            return await this.TimeSeries.SaveForecastDataSamplesAsync(forecastDataSamples, cancellationToken)
                             .ConfigureAwait(false);
        }

        // The same rule as for observed samples: the period spans min to max sample time, and an
        // empty forecast has already returned.
        FiniteIntervalTime dataSamplesPeriod = new(forecastDataSamples.DataSamples.Min(ds => ds.Time), forecastDataSamples.DataSamples.Max(ds => ds.Time));

        TimeSeriesDataSamplesValidationWorkflowContext workflowContext = new(this.TimeSeries.EntityStore!);

        var dataSamplesSaved = this.TimeSeries
                                 .ExecuteWorkflow(forecastDataSamples.DataSamples,
                                     EmptyInputsTimeSeries.Instance,
                                     dataSamplesPeriod,
                                     new ForecastDataComputeManagerTimeSeriesManager(forecastDataSamples.Forecast),
                                     workflowContext,
                                     true)
                                 .ToDictionary(ds => ds.Time, ds => (DataSample<TValue>)ds);

        // A forecast sample whose time the workflow did not return makes this lookup throw.
        return forecastDataSamples.DataSamples
                                  .Select(ds => new SavedDataSample<TValue>(ds, dataSamplesSaved[ds.Time]))
                                  .ToArray();
    }

    /// <inheritdoc/>
    [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = ValidationHelper.InternalCodeSuppressMessage)]
    [SuppressMessage("Usage", "CA2208:Instantiate argument exceptions correctly", Justification = ValidationHelper.InternalCodeSuppressMessage)]
    internal override void SaveDataSamplesInternal(IReadOnlyList<DataSample> dataSamples)
    {
        ContractReboot.Requires<ArgumentNullException>(dataSamples != null, null);

        ValidationHelper.AllItemsAreNotNull(dataSamples, nameof(dataSamples));

        // The cast view exposes the untyped list as typed samples; an element of another value
        // type fails when it is read, not here.
        this.SaveDataSamples(new CastReadOnlyList<DataSample, DataSample<TValue>>(dataSamples));
    }

    private async Task<bool> IsDeferRawSamplesSavingBeforeComputationEnabled()
    {
        if (this.deferRawSampleSaving.HasValue)
        {
            return this.deferRawSampleSaving.Value;
        }

        var featureManager = this.TimeSeries?.ServiceProviderInternal?.GetService<IFeatureManager>();

        if (featureManager == null)
        {
            // With no feature manager registered, deferral is treated as off and that answer is
            // cached too.
            this.deferRawSampleSaving = false;
        }
        else
        {
            var isEnabled = await featureManager.IsEnabledAsync("DeferRawSamplesSavingBeforeComputation").ConfigureAwait(false);

            this.deferRawSampleSaving = isEnabled;
        }

        // Always set by one of the branches above, so the null-forgiving access cannot fail.
        return this.deferRawSampleSaving!.Value;
    }

    private bool HasTimeSeriesValidatorsOrGapFillerWithInputDependencies()
    {
        // Counts sources of this series in the dependency graph. Callers reach this only after
        // TimeSeries and a loaded EntityStore were checked.
        return this.TimeSeries!.EntityStore.TimeSeriesDependencyGraph.GetSources(this.TimeSeries).Count > 0;
    }
}
