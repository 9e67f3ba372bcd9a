using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Threading;

using FendaVia.Em2s.Collections;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.DataContainers;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Em2s.Traces;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// Options to compute output time series according to a starting node and a starting time.
/// This class is used by the <see cref="ComputeManager.Compute(ComputeOptionsBase)"/> method to start computation.
/// </summary>
public abstract class ComputeOptionsBase
{
    private readonly NonNullItemCollection<TimeSeriesBase> timeSeriesToCompute;
    private Forecast forecast;
    private int? maxDegreeOfParallelism;
    private CancellationToken cancellationToken;
    private bool isFrozen;
    private IProgress progress;
    private bool deletePreviousDataSamples;
    private bool computeLastIncompletePeriods;
    private TimeSeriesDataContainer timeSeriesDataContainer;

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Argument verification is done by the ValidationHelper class.")]
    internal abstract ComputationGraph BuildGraph(ITimeSeriesDependencyGraphInternal timeSeriesGraph, Lordetro.Em2s.Application.Observability.ComputeManagerInstrumentation metrics, TimeSeriesActivitySourcePublisher timeSeriesActivitySourcePublisher);

    internal ComputeOptionsBase()
    {
        // Incomplete last periods are recomputed by default; see ComputeLastIncompletePeriods.
        this.computeLastIncompletePeriods = true;

        // The configuration value wins; without it the ParallelHelper default is used, so this
        // value is normally not null here.
        if (ExecutionSection.Current.ComputeManager.MaxDegreeOfParallelism.HasValue)
        {
            this.maxDegreeOfParallelism = ExecutionSection.Current.ComputeManager.MaxDegreeOfParallelism.Value;
        }
        else
        {
            this.maxDegreeOfParallelism = ParallelHelper.GetDefaultMaxDegreeOfParallelism();
        }

        // This collection refuses duplicates and refuses changes once the options are frozen.
        this.timeSeriesToCompute = new TimeSeriesCollection(this);
        // Progress is never null by default, so reporting needs no null check; the setter also
        // rejects null.
        this.progress = FendaVia.Em2s.Progress.None;
        this.timeSeriesDataContainer = null;
    }

    /// <summary>
    /// Gets the collection of <see cref="TimeSeriesBase"/> to compute.
    /// </summary>
    public NonNullItemCollection<TimeSeriesBase> TimeSeriesToCompute
    {
        get
        {
            return this.timeSeriesToCompute;
        }
    }

    /// <summary>
    /// Gets or sets the <see cref="Forecast"/> instance used during the computations.
    /// When this value is `null`, regular observed data will be used.
    /// </summary>
    public Forecast Forecast
    {
        get
        {
            return this.forecast;
        }

        set
        {
            CheckObjectState();

            this.forecast = value;
        }
    }

    /// <summary>
    /// Gets or sets the maximum degree of parallelism.
    /// When this value is not explicitly sets, the value is taken from the application's configuration section.
    /// When this value is missing in the configuration file, a default value is used.
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is not greater than <c>0</c>.</exception>
    public int? MaxDegreeOfParallelism
    {
        get
        {
            return this.maxDegreeOfParallelism;
        }

        set
        {
            // The range is checked before the frozen state, so an invalid value such as 0 fails
            // with ArgumentOutOfRangeException even on frozen options.
            ContractReboot.Requires<ArgumentOutOfRangeException>(!value.HasValue || value.Value > 0, null);
            CheckObjectState();

            this.maxDegreeOfParallelism = value;
        }
    }

    /// <summary>
    /// Gets or sets the cancellation token used to request a computation cancellation.
    /// </summary>
    public CancellationToken CancellationToken
    {
        get
        {
            return this.cancellationToken;
        }

        set
        {
            CheckObjectState();

            this.cancellationToken = value;
        }
    }

    /// <summary>
    /// Gets or sets whether to compute the last part of time series where the interval time duration is bigger than the available data.
    /// For example, when computing a monthly accumulation from a daily time series, the value computed
    /// during the last month may not be the full month total accumulation but only the daily accumulation up to the last available value.
    /// When this property is set to `true`, this last month will be recalculated. Otherwise it will be ignored.
    /// The default value is `true`.
    /// </summary>
    public bool ComputeLastIncompletePeriods
    {
        get
        {
            return this.computeLastIncompletePeriods;
        }

        set
        {
            CheckObjectState();

            this.computeLastIncompletePeriods = value;
        }
    }

    /// <summary>
    /// Gets or sets whether to delete data samples of a <see cref="PeriodicTimeSeries"/> prior to a computation.
    /// </summary>
    public bool DeletePreviousDataSamples
    {
        get
        {
            return this.deletePreviousDataSamples;
        }

        set
        {
            CheckObjectState();

            this.deletePreviousDataSamples = value;
        }
    }

    /// <summary>
    /// Gets or sets the <see cref="IProgress"/> instance reporting computation progression.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="value"/> is <c>null</c>.</exception>
    public IProgress Progress
    {
        get
        {
            return this.progress;
        }

        set
        {
            ValidationHelper.IsNotNull(value, nameof(value));
            CheckObjectState();

            this.progress = value;
        }
    }

    /// <summary>
    /// Gets or sets the stored data for all timeseries computation.
    /// </summary>
    public TimeSeriesDataContainer TimeSeriesDataContainer
    {
        get
        {
            return this.timeSeriesDataContainer;
        }

        set
        {
            CheckObjectState();

            this.timeSeriesDataContainer = value;
        }
    }

    /// <summary>
    /// Every setter and collection change calls this, so after Freeze all options throw
    /// InvalidOperationException.
    /// </summary>
    internal void CheckObjectState()
    {
        if (this.isFrozen)
        {
            throw new InvalidOperationException(ComputeManagerResources.ComputeOptionsFrozen);
        }
    }

    /// <summary>
    /// There is no unfreeze; freezing is one-way for this instance.
    /// </summary>
    internal void Freeze()
    {
        this.isFrozen = true;
    }

    private sealed class TimeSeriesCollection : NonNullItemCollection<TimeSeriesBase>
    {
        private readonly ComputeOptionsBase computeOptions;

        public TimeSeriesCollection(ComputeOptionsBase inputTimeSeriesComputeOptions)
        {
            ValidationHelper.IsNotNull(inputTimeSeriesComputeOptions, nameof(inputTimeSeriesComputeOptions));

            this.computeOptions = inputTimeSeriesComputeOptions;
        }

        protected override void InsertItem(int index, TimeSeriesBase item)
        {
            this.computeOptions.CheckObjectState();

            // Duplicates are detected by reference, so two distinct instances of the same series
            // are both accepted.
            this.CheckExistingTimeSeries(item);

            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, TimeSeriesBase item)
        {
            this.computeOptions.CheckObjectState();

            // SetItem with the item already at that index still throws, because the check scans
            // all items including the one being replaced.
            this.CheckExistingTimeSeries(item);

            base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            this.computeOptions.CheckObjectState();

            base.ClearItems();
        }

        protected override void RemoveItem(int index)
        {
            this.computeOptions.CheckObjectState();

            base.RemoveItem(index);
        }

        private void CheckExistingTimeSeries(TimeSeriesBase item)
        {
            // A linear scan, so each addition costs O(n).
            if (this.Items.Any((ts) => ReferenceEquals(ts, item)))
            {
                throw new ArgumentException(ComputeManagerResources.InputTimeSeriesAlreadyExists, nameof(item));
            }
        }
    }
}
