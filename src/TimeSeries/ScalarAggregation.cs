/*
 * Instant compute method that combines several scalar input series into one value at the same
 * timestamp, using the chosen aggregate type. It declares every input as a dependency, takes the
 * single sample each input supplies for that time, and aggregates them with the validity threshold
 * and the configured quality method. Any present result that MathHelper.IsValid rejects becomes a
 * missing sample.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Represents the <see cref="ScalarTimeSeries"/> compute method that computes the aggregation of a given
/// input time series. The aggregation is performed for the same time as the computed one.
/// </summary>
[DataContract(Namespace = Em2sConstants.Em2sXmlNamespace, Name = "ScalarAggregation")]
[LocalizableDisplayName(typeof(TimeSeriesUIResources), "ScalarAggregation")]
[Metadata.MetadataTag("ac:generic")]
[Metadata.MetadataTag("ac:time-based")]
[Metadata.MetadataTag("em2s.hidden-type")]
public class ScalarAggregation : InstantComputeMethodBase<double>
{
    /// <summary>
    /// Applied by the constructor; configured values must fall between 0 and 100.
    /// </summary>
    public const byte DefaultValidityThreshold = 50;

    public ScalarAggregation()
    {
        InputCollection = new();
        ValidityThreshold = DefaultValidityThreshold;
    }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesUIResources), "ScalarAggregationValidityThreshold")]
    [Range(typeof(byte), "0", "100")]
    public byte ValidityThreshold
    {
        get;
        set;
    }

    /// <summary>
    /// Exposes the inner collection of the persisted InputCollection, so inputs added here are the
    /// ones serialized.
    /// </summary>
    public Collection<ScalarTimeSeries> Input => InputCollection.Collection;

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesUIResources), "ScalarAggregationAggregateType")]
    public AggregateType AggregateType { get; set; }

    /// <summary>
    /// Serialized under the data member name "Input". NotEmpty requires at least one input series
    /// for validation to pass.
    /// </summary>
    [ConfigurationPersistable]
    [DataMember(Name = "Input")]
    [LocalizableDisplayName(
        typeof(TimeSeriesUIResources),
        "ScalarAggregationInputs")]
    [DataAnnotations.NotEmpty]
    private EntityCollection<ScalarTimeSeries> InputCollection
    {
        get;
        set;
    }

    public override DataSample<double> Compute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IInstantComputeContext computeContext)
    {
        // The sequence is lazy, so Single runs as Aggregate enumerates it, and it throws for any
        // input that does not supply exactly one sample.
        var inputs = Input.Select(input => inputDataSamples.Get(input).Single());
        var options = new TimeSeriesComputeAggregationOptions
        {
            Time = time,
            ValidityThreshold = ValidityThreshold,
            QualityMethod = DataSampleQualityMethod
        };

        DataSample<double> computedDataSample = TimeSeriesCompute.Aggregate(AggregateType, inputs, options);

        // A present sample whose value MathHelper.IsValid rejects is replaced by a missing one at
        // the requested time. Samples that are already missing pass through unchanged.
        if (!computedDataSample.IsMissing && !MathHelper.IsValid(computedDataSample.Value))
        {
            return DataSample<double>.CreateMissing(time);
        }

        return computedDataSample;
    }

    protected override void OnInitializeDependencies(
        IReadOnlyCollection<EntityBase> entities,
        ITimeSeriesObjectDependencies dependencies)
    {
        // Entities are not used, so this override also works when
        // ComputeMethodBase.GetDependencies passes its unsupported entity collection.
        dependencies.RegisterInputs(Input);

        base.OnInitializeDependencies(entities, dependencies);
    }

    [OnDeserializing]
    private void OnDeserializing(StreamingContext context)
    {
        // Data contract deserialization does not run constructors, so the collection must exist
        // here before the serialized inputs are filled in.
        InputCollection = new();
    }
}
