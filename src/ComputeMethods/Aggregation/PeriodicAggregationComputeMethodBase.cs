/*
 * Aggregates one or more scalar input series over each recurring period into a single double
 * sample. The overridden properties tell the recurrent base how to shape each input window, and
 * they change with the aggregate type: RectangleIntegral, Last and TrapezoidalIntegral need
 * samples at and after the period edges. Validate allows those types only with exactly one input.
 * OnInitialize sets up a window for each input, and OnCompute merges the samples of all inputs
 * into one aggregation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.DataAnnotations;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ComputeMethods;

namespace FendaVia.Em2s.ComputeMethods.Aggregation;

/// <summary>
/// Applies an <see cref="AggregationComputeMethodBase">aggregation compute method</see> on a time series and exports the result to one or more output time series.
/// </summary>
[DataContract(Name = "PeriodicAggregationComputeMethodBase", Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
public abstract class PeriodicAggregationComputeMethodBase : RecurrentComputeMethodBase<double>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PeriodicAggregationComputeMethodBase" /> class.
    /// </summary>
    protected PeriodicAggregationComputeMethodBase()
    {
        InputTimeSeriesCollection = new EntityCollection<ScalarTimeSeries>();
    }

    /// <summary>
    /// Gets the input time series collection.
    /// </summary>
    [Required]
    public Collection<ScalarTimeSeries> InputTimeSeries => InputTimeSeriesCollection.Collection;

    [DataMember(Name = "InputTimeSeries")]
    [ConfigurationPersistable]
    [NotEmpty]
    [LocalizableDisplayName(typeof(ComputeMethodResources), "InputTimeSeriesList")]
    private EntityCollection<ScalarTimeSeries> InputTimeSeriesCollection { get; set; }

    /// <summary>
    /// Gets or sets the type of the aggregate.
    /// </summary>
    /// <value>
    /// The type of the aggregate.
    /// </value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(ComputeMethodResources), "AggregateType")]
    public AggregateType AggregateType { get; set; }

    /// <summary>
    /// The end-time sample is kept only for the types in IntegralTypes; for example, Average stops
    /// before the end boundary.
    /// </summary>
    protected override bool IncludeDataSampleAtEndTime => IntegralTypes.Contains(AggregateType);

    protected override PreviousSampleQueryPolicy PreviousSampleQueryPolicy
    {
        get
        {
            if (BaseExtendPreviousValue)
            {
                return PreviousSampleQueryPolicy.WhenNoSampleAtStartTime;
            }

            // Without ExtendPreviousValue, only IntegralTypes ask for the prior sample when none
            // lies at the start. Average gets None, while RectangleIntegral gets
            // WhenNoSampleAtStartTime.
            return IntegralTypes.Contains(AggregateType) ? PreviousSampleQueryPolicy.WhenNoSampleAtStartTime : PreviousSampleQueryPolicy.None;
        }
    }

    protected override bool IncludeDataSampleAfterThePeriod => IntegralTypes.Contains(AggregateType);
    /// <summary>
    /// The window reaches back before the period only when ExtendPreviousValue is on and MaxGap is
    /// set. In that case it reaches back by MaxGap rounded to seconds; otherwise the lookback is
    /// zero.
    /// </summary>
    protected override TimeSpan TimeSpanBeforePeriod
    {
        get
        {
            if (!BaseExtendPreviousValue || !MaxGap.HasValue)
            {
                return TimeSpan.Zero;
            }

            return TimeSpanHelper.RoundToSeconds(MaxGap.Value);
        }
    }

    protected override bool IncludeOutOfBoundSamplesOnEachStep => false;

    public override void Validate(IObjectValidationContext context)
    {
        base.Validate(context);

        // An integral type with zero inputs or with two or more inputs yields one validation
        // error.
        if (IntegralTypes.Contains(AggregateType) && InputTimeSeries.Count != 1)
        {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, ComputeMethodResources.IntegralMethodCanOnlyHaveOneInput));
        }
    }

    protected override DataSample<double> OnCompute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IComputeMethodContext computeContext)
    {
        var useNewMissingAndInvalidSampleManagement = UseLegacyMissingAndInvalidManagementRule(computeContext);
        // Samples from every input series are gathered into one array, so a single aggregation
        // covers all inputs.
        var dataSamples = ConcatenateDataSamples(InputTimeSeries, inputDataSamples, useNewMissingAndInvalidSampleManagement).ToArray();
        var context = new AggregationContext(computeContext, MaxGap);
        // A null aggregation result becomes a missing sample stamped at the computation time, so a
        // sample is returned either way.
        return TimeSeriesAggregation.Aggregate(AggregateType, time, context, dataSamples) ?? DataSample<double>.CreateMissing(time);
    }

    protected override void OnInitialize(IPeriodicComputeMethodConfiguration configuration)
    {
        base.OnInitialize(configuration);

        // Each input series gets its own input window configured through the base configuration.
        foreach (var inputTimeSeries in InputTimeSeries)
        {
            ConfigureInputData(configuration, inputTimeSeries);
        }
    }

    protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
    {
        base.OnInitializeDependencies(entities, dependencies);
        dependencies.RegisterInputs(InputTimeSeries);
    }

    /// <summary>
    /// This array is shared by the window properties and by Validate, so adding a type here changes
    /// both the window shape and the one-input rule.
    /// </summary>
    protected static readonly AggregateType[] IntegralTypes = { AggregateType.RectangleIntegral, AggregateType.Last, AggregateType.TrapezoidalIntegral };
}
