/*
 * Aggregates one scalar input series over a time window supplied by
 * InstantaneousComputeMethodWithTimeWindowBase and produces one double per compute time. OnCompute
 * takes every sample of the input that falls in the window. Outside legacy mode it first filters
 * out invalid or missing samples, then aggregates with an AggregationContext that carries the
 * compute context and MaxGap. OnInitialize delegates the window setup to ConfigureInputData, so
 * the samples OnCompute sees depend on that base configuration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.DataAnnotations;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ComputeMethods;

namespace FendaVia.Em2s.ComputeMethods.Aggregation;

[DataContract(Namespace = "http://schemas.lordetro-env.example/aquadvanced/1.0.0")]
[LocalizableDisplayName(typeof(ComputeMethodResources), nameof(ComputeMethodResources.InstantRollingAggregationComputeMethod))]
[MetadataTag("ac:generic")]
[MetadataTag("ac:time-based")]
public class InstantRollingAggregationComputeMethod : InstantaneousComputeMethodWithTimeWindowBase<double>
{
    /// <summary>
    /// InputTimeSeries reads and writes through this reference, so the constructor creates it.
    /// </summary>
    public InstantRollingAggregationComputeMethod()
    {
        InputTimeSeriesReference = new EntityReference<ScalarTimeSeries>();
    }

    /// <summary>The time serie on which the instantaneous method is aggregated.</summary>
    [Required]
    public ScalarTimeSeries InputTimeSeries
    {
        // The property forwards to the reference's Instance, so setting it changes the persisted
        // reference.
        get => InputTimeSeriesReference.Instance;
        set => InputTimeSeriesReference.Instance = value;
    }

    /// <summary>The type of compute.</summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(ComputeMethodResources), nameof(ComputeMethodResources.AggregateType))]
    public AggregateType AggregateType { get; set; }

    /// <summary>
    /// The window includes a sample stamped exactly at its end time, which the aggregate then takes
    /// into account.
    /// </summary>
    protected override bool IncludeDataSampleAtEndTime => true;

    /// <summary>
    /// Persisted under "InputTimeSeries"; EntityReferenceRequired requires the reference to be set.
    /// </summary>
    [DataMember(Name = "InputTimeSeries")]
    [ConfigurationPersistable]
    [EntityReferenceRequired]
    [LocalizableDisplayName(typeof(ComputeMethodResources), nameof(ComputeMethodResources.InputTimeSeries))]
    private EntityReference<ScalarTimeSeries> InputTimeSeriesReference { get; set; }

    protected override DataSample<double> OnCompute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IComputeMethodContext computeContext)
    {
        var inputDataSeries = inputDataSamples.Get(InputTimeSeries);

        // In legacy mode, invalid and missing samples are passed to the aggregate unchanged.
        if (!UseLegacyMissingAndInvalidManagementRule(computeContext))
        {
            inputDataSeries = this.FilterInvalidOrMissingSamples(inputDataSeries).ToArray();
        }

        // MaxGap reaches the aggregation only through this context.
        AggregationContext aggregationContext = new(computeContext, MaxGap);

        // A null result from Aggregate becomes a missing sample at the compute time.
        return TimeSeriesAggregation.Aggregate(AggregateType, time, aggregationContext, inputDataSeries)
            ?? DataSample<double>.CreateMissing(time);
    }

    protected override void OnInitialize(IInstantComputeMethodConfiguration configuration)
    {
        base.OnInitialize(configuration);

        // The input window is set up by the base class helper for the single input.
        ConfigureInputData(configuration, InputTimeSeries);
    }

    protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
    {
        // The single input is registered as a dependency.
        base.OnInitializeDependencies(entities, dependencies);

        // Register all inputs
        dependencies.RegisterInputs(InputTimeSeries);
    }
}
