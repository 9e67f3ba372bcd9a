/*
 * Combines the values of several input time series at one compute time into a single double, using
 * the aggregate chosen in AggregateType. For each input, OnCompute picks one sample from
 * GetBefore: either one stamped exactly at the compute time or, when ExtendPreviousValue is set,
 * any earlier sample. It then aggregates the picked samples under either the legacy missing-value
 * rules or the current ones. OnInitialize widens each input window backwards by MaxGap so that
 * earlier samples reach OnCompute, and OnInitializeDependencies registers every input.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.DataAnnotations;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ComputeMethods;

namespace FendaVia.Em2s.ComputeMethods.Aggregation;

/// <summary>A compute method used to aggregate instantaneous values.</summary>
[DataContract(Namespace = "http://schemas.lordetro-env.example/aquadvanced/1.0.0")]
[LocalizableDisplayName(typeof(ComputeMethodResources), nameof(ComputeMethodResources.InstantAggregationComputeMethod))]
[MetadataTag("ac:generic")]
public class InstantAggregationComputeMethod : InstantaneousComputeMethodBase<double>, IMethodWithPreviousValueExtension
{
    /// <summary>
    /// InputTimeSeries reads through this collection, so the constructor creates it empty.
    /// </summary>
    public InstantAggregationComputeMethod()
    {
        InputTimeSeriesCollection = new EntityCollection<ScalarTimeSeries>();
    }

    /// <summary>The time series inputs of the method.</summary>
    [Required]
    public Collection<ScalarTimeSeries> InputTimeSeries => InputTimeSeriesCollection.Collection;

    /// <summary>The compute type.</summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(ComputeMethodResources), nameof(ComputeMethodResources.AggregateType))]
    public AggregateType AggregateType { get; set; }

    /// <summary>When true, the latest data sample before the compute time is used for each input instead of
    /// requiring a sample exactly at the compute time.</summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(ComputeMethodResources), nameof(ComputeMethodResources.ExtendPreviousValue))]
    public bool ExtendPreviousValue
    {
        // The flag is stored in the base class field BaseExtendPreviousValue, so the base class
        // sees the same value.
        get => BaseExtendPreviousValue;
        set => BaseExtendPreviousValue = value;
    }

    /// <summary>
    /// The private collection is persisted under the name "InputTimeSeries", and NotEmpty requires
    /// at least one input.
    /// </summary>
    [DataMember(Name = "InputTimeSeries")]
    [ConfigurationPersistable]
    [NotEmpty]
    [LocalizableDisplayName(typeof(ComputeMethodResources), nameof(ComputeMethodResources.InputTimeSeriesList))]
    private EntityCollection<ScalarTimeSeries> InputTimeSeriesCollection { get; set; }

    /// <summary>
    /// The Last aggregate is rejected unless IgnoreMissingValues is true; no other aggregate type
    /// is checked here.
    /// </summary>
    public override void Validate(IObjectValidationContext context)
    {
        if (AggregateType == AggregateType.Last && !IgnoreMissingValues)
        {
            // The error is attached to the AggregateType property and carries its current value.
            context.AddPropertyError(() => AggregateType,
                ComputeMethodResources.AggregateTypeDoesNotSupportMissingValues, AggregateType);
        }
    }

    /// <summary>
    /// Both branches pick the first sample that GetBefore yields for each series. An input with no
    /// matching sample gives null and is dropped, so the array can be shorter than InputTimeSeries.
    /// </summary>
    protected override DataSample<double> OnCompute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IComputeMethodContext computeContext)
    {
        // In legacy mode, one stale or absent input makes the whole result missing.
        if (UseLegacyMissingAndInvalidManagementRule(computeContext))
        {
            var firsDataSample = InputTimeSeries
                .Select(series => inputDataSamples
                    .GetBefore(series, time)
                    .FirstOrDefault(s => ExtendPreviousValue || s.Time.Equals(time)))
                .Where(s => s != null).ToArray();

            // Verify nothing too old
            if (firsDataSample.Any(s => s.ExceedsMaxGap(time, MaxGap)))
            {
                // A single selected sample older than MaxGap invalidates the result instead of
                // being skipped.
                return DataSample<double>.CreateMissing(time);
            }

            // For example, with 3 inputs and only 2 selected samples, the result is missing.
            if (firsDataSample.Length != InputTimeSeries.Count)
            {
                return DataSample<double>.CreateMissing(time);
            }

            // A null result from Aggregate is replaced by a missing sample at the compute time.
            return TimeSeriesAggregation.Aggregate(AggregateType, time, firsDataSample) ??
                DataSample<double>.CreateMissing(time);
        }
        else
        {
            // We consider the missing and invalid samples exactly the same way
            var firsDataSample = InputTimeSeries
                .Select(series => inputDataSamples
                    .GetBefore(series, time)
                    .FirstOrDefault(s => ExtendPreviousValue || s.Time.Equals(time)))
                .Where(s => s != null && !s.ExceedsMaxGap(time, MaxGap) && this.MustTakeInvalidOrMissingSample(s)).ToArray();

            // When IgnoreMissingValues is true, the aggregate runs over whatever samples survived
            // the filter, even if fewer than the number of inputs.
            if (!IgnoreMissingValues && firsDataSample.Length != InputTimeSeries.Count)
            {
                return DataSample<double>.CreateMissing(time);
            }

            // In this branch, the result of Aggregate is returned without substitution.
            return TimeSeriesAggregation.Aggregate(AggregateType, time, firsDataSample!);
        }
    }

    protected override void OnInitialize(IInstantComputeMethodConfiguration configuration)
    {
        base.OnInitialize(configuration);

        // The window is widened only when both settings are in effect, and MaxGap is rounded to
        // whole seconds.
        if (ExtendPreviousValue && MaxGap != null)
        {
            foreach (var input in InputTimeSeries)
            {
                configuration.SetupInputWindow(input).TakeBefore(MaxGap.Value.RoundToSeconds());
            }
        }
    }

    protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
    {
        base.OnInitializeDependencies(entities, dependencies);

        dependencies.RegisterInputs(InputTimeSeries);
    }
}
