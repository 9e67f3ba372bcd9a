/*
 * Periodic compute method that aggregates one scalar input series over each period set by
 * TimeSpan. Initialization hands TimeSpan to the configuration as the period, and dependency setup
 * declares the single input. Each compute call aggregates every sample the input supplies for the
 * period, using the aggregate type and validity threshold. The options carry only the time and the
 * threshold. Present results that MathHelper.IsValid rejects are turned into missing samples.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Represents the <see cref="ScalarTimeSeries"/> compute method that computes the aggregation of a given input
/// time series. The aggregation is performed for each time span computed by <see cref="TimeSpan"/>, <paramref name="time"/>
/// and <see cref="TimeSpanType.Absolute"/>.
/// </summary>
[DataContract(Namespace = Em2sConstants.Em2sXmlNamespace, Name = "ScalarTimeSpanAggregation")]
[LocalizableDisplayName(typeof(TimeSeriesUIResources), "ScalarTimeSpanAggregation")]
[Metadata.MetadataTag("ac:generic")]
[Metadata.MetadataTag("ac:time-based")]
[Metadata.MetadataTag("em2s.hidden-type")]
public class ScalarTimeSpanAggregation : PeriodicComputeMethodBase<double>
{
    /// <summary>
    /// Applied by the constructor; the Range attribute accepts 0 to 100.
    /// </summary>
    public const byte DefaultValidityThreshold = 50;

    public ScalarTimeSpanAggregation()
    {
        InputReference = new();
        ValidityThreshold = DefaultValidityThreshold;
    }

    [DataMember]
    [ConfigurationPersistable]
    [Range(typeof(byte), "0", "100")]
    [LocalizableDisplayName(typeof(TimeSeriesUIResources), "ScalarTimeSpanAggregationValidityThreshold")]
    public byte ValidityThreshold
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the time span (see <see cref="TimeSpanType.Absolute"/>) concerned by the aggregations.
    /// </summary>
    /// <remarks>
    /// The default value is <see cref="TimeSpan.Zero"/>.
    /// </remarks>
    [DataMember]
    [ConfigurationPersistable]
    [Range(typeof(TimeSpan), "00:00:01", "999999.23:59:59")]
    [LocalizableDisplayName(typeof(TimeSeriesUIResources), "ScalarTimeSpanAggregationTimeSpan")]
    public TimeSpan TimeSpan { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesUIResources), "ScalarTimeSpanAggregationAggregateType")]
    public AggregateType AggregateType { get; set; }

    /// <summary>
    /// Reads and writes the series held by the persisted InputReference, which the constructor
    /// always creates.
    /// </summary>
    public ScalarTimeSeries InputTimeSeries
    {
        get => InputReference.Instance;
        set => InputReference.Instance = value;
    }

    /// <summary>
    /// Serialized under the data member name "Input", and EntityReferenceRequired requires it to
    /// point at a series. The public wrapper above is what callers use.
    /// </summary>
    [DataMember(Name = "Input")]
    [ConfigurationPersistable]
    [DataAnnotations.EntityReferenceRequired]
    [LocalizableDisplayName(typeof(TimeSeriesUIResources), "ScalarTimeSpanAggregationInputReference")]
    private EntityReference<ScalarTimeSeries> InputReference
    {
        get;
        set;
    }

    public override DataSample<double> Compute(
        TimeSeriesInputsDataSamples inputDataSamples,
        DateTime time,
        IPeriodicComputeContext computeContext)
    {
        DataSample<double>[] dataSamples = inputDataSamples.Get(InputTimeSeries);
        // An input with no samples for the period gives a missing sample stamped with the
        // requested time, and aggregation is skipped.
        if (dataSamples.Length == 0)
        {
            return DataSample<double>.CreateMissing(time);
        }

        var options = new TimeSeriesComputeAggregationOptions
        {
            Time = time,
            ValidityThreshold = ValidityThreshold
        };

        DataSample<double> computedDataSample = TimeSeriesCompute.Aggregate(AggregateType, dataSamples, options);

        // For example, if the aggregate comes back present but with a value that
        // MathHelper.IsValid rejects, the caller receives a missing sample at the requested time
        // instead.
        if (!computedDataSample.IsMissing && !MathHelper.IsValid(computedDataSample.Value))
        {
            return DataSample<double>.CreateMissing(time);
        }

        return computedDataSample;
    }

    protected override void OnInitialize(IPeriodicComputeMethodConfiguration configuration)
    {
        ValidationHelper.IsNotNull(configuration, nameof(configuration));

        // The period is the configured TimeSpan. Its Range attribute requires at least one second,
        // so the default of zero fails validation.
        configuration.SetupPeriod(TimeSpan);
    }

    protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
    {
        // Declares the one input as this method's dependency. Entities are not read, so the
        // GetDependencies path in ComputeMethodBase also works.
        dependencies.RegisterInputs(InputTimeSeries);

        base.OnInitializeDependencies(entities, dependencies);
    }
}
