using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.DataAnnotations;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ComputeMethods;

namespace FendaVia.Em2s.ComputeMethods.Aggregation;

/// <summary>
/// Produces an instantaneous time series that evaluates the aggregation over a recurring period that precedes the evaluation time.
/// </summary>
[DataContract(Namespace = "http://schemas.lordetro-env.com/aquadvanced/1.0.0")]
[LocalizableDisplayName(typeof(ComputeMethodResources), "InstantRunningAggregationComputeMethod")]
[MetadataTag("ac:generic")]
[MetadataTag("ac:time-based")]
public class InstantRunningAggregationComputeMethod : InstantaneousComputeMethodBase<double>
{
    /// <summary>
    /// Cache of the recurring period built from Period; it is built on first use and never rebuilt,
    /// so a later change to Period is not picked up by this instance.
    /// </summary>
    private RecurringPeriod builtPeriod;

    /// <summary>
    /// Initializes a new instance of the <see cref="InstantRunningAggregationComputeMethod" /> class.
    /// </summary>
    public InstantRunningAggregationComputeMethod()
    {
        InputTimeSeriesReference = new EntityReference<ScalarTimeSeries>();
    }

    /// <summary>
    /// Gets or sets the input time series from which the result is computed.
    /// </summary>
    /// <value>
    /// The input time series.
    /// </value>
    public ScalarTimeSeries InputTimeSeries
    {
        get => InputTimeSeriesReference.Instance;

        set => InputTimeSeriesReference.Instance = value;
    }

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
    /// Gets or sets the period over which the instantaneous result is computed of this compute method.
    /// </summary>
    /// <value>
    /// The period.
    /// </value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), "Period")]
    public RecurringPeriodConfiguration Period { get; set; }

    [DataMember(Name = "InputTimeSeries")]
    [ConfigurationPersistable]
    [EntityReferenceRequired]
    [LocalizableDisplayName(typeof(ComputeMethodResources), "InputTimeSeries")]
    private EntityReference<ScalarTimeSeries> InputTimeSeriesReference { get; set; }

    /// <summary>
    /// Period must be set before the first access, because Build is called on it directly without a
    /// null check.
    /// </summary>
    private RecurringPeriod BuiltPeriod => builtPeriod ?? (builtPeriod = Period.Build());

    private TimeSpan TimeSpanBeforeComputationTime
    {
        get
        {
            // The input window and the context start are extended back only when previous-value
            // extension is on and a maximum gap is set; otherwise both start exactly at the period
            // start.
            if (!BaseExtendPreviousValue || !MaxGap.HasValue)
            {
                return TimeSpan.Zero;
            }

            // The gap is rounded to whole seconds so the extended start lands on a second
            // boundary, in line with the whole-second times used elsewhere in this code.
            return TimeSpanHelper.RoundToSeconds(MaxGap.Value);
        }
    }

    /// <summary>
    /// Called when this instance is computed.
    /// </summary>
    /// <param name="inputDataSamples">The input data samples.</param>
    /// <param name="time">The time.</param>
    /// <param name="computeContext">The compute context.</param>
    /// <returns></returns>
    protected override DataSample<double> OnCompute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IComputeMethodContext computeContext)
    {
        var dataSamples = inputDataSamples.Get(InputTimeSeries);
        // MaxGap is handed to the aggregation so that gaps between samples larger than it can be
        // treated differently from ordinary spacing.
        var context = new AggregationContext(computeContext, MaxGap);
        // The result may be null here; unlike the periodic base, no missing sample is substituted.
        return TimeSeriesAggregation.Aggregate(AggregateType, time, context, dataSamples);
    }

    /// <summary>
    /// Called when the <see cref="InstantaneousComputeMethodBase{T}" /> has to be initialized (configured).
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    protected override void OnInitialize(IInstantComputeMethodConfiguration configuration)
    {
        base.OnInitialize(configuration);
        // The window reaches back by the rounded gap before the current period and keeps the
        // sample at the evaluation time, matching the filter built below.
        configuration.SetupInputWindow(InputTimeSeries).TakeBefore(BuiltPeriod, TimeSpanBeforeComputationTime).IncludeEndingDataSample();
    }

    /// <summary>
    /// Called to initialize the dependencies.
    /// </summary>
    protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
    {
        base.OnInitializeDependencies(entities, dependencies);
        dependencies.RegisterInputs(InputTimeSeries);
    }

    /// <summary>
    /// Creates the actual compute method context that will be used during the computation.
    /// </summary>
    /// <param name="context">The compute context.</param>
    /// <param name="time">The computation time.</param>
    /// <returns>
    /// The created compute method context.
    /// </returns>
    protected override IComputeMethodContext PrepareComputeMethodContext(IInstantComputeContext context, DateTime time)
    {
        var timeService = context.ServiceProvider.GetService<ITimeService>();
        var periodCalendar = new RecurrentPeriodCalendar(BuiltPeriod, timeService);
        // The input range starts at the start of the period containing the evaluation time, moved
        // back by the same span used for the input window. For example, a daily period evaluated
        // at 14:00 with a 30-minute gap starts at 23:30 the previous day and ends at 14:00.
        return new ComputeMethodContext(context.ServiceProvider, periodCalendar.GetCurrent(time) - TimeSpanBeforeComputationTime, time);
    }

    /// <summary>
    /// When overridden in a derived class, builds the <see cref="TimeSeriesInputDataFilter" /> that will be used to filter the input data.
    /// </summary>
    /// <param name="timeSeries">The input time series.</param>
    /// <param name="inputDataSamples">The input data samples.</param>
    /// <param name="computeContext">The compute context.</param>
    /// <returns>
    /// The resulting time series input data filter if the derived class supports it; <c>null</c> otherwise.
    /// </returns>
    protected override TimeSeriesInputDataFilter BuildTimeSeriesInputDataFilter(TimeSeriesBase timeSeries, TimeSeriesInputsDataSamples inputDataSamples, IComputeMethodContext computeContext)
    {
        // With extension on, the last existing sample is fetched even when one lies after the
        // start time, so the value carried into the period is always available.
        return new TimeSeriesInputDataFilterBuilder(timeSeries, inputDataSamples, computeContext.InputDataStartTime, computeContext.InputDataEndTime).WithIncludeDataSampleAtEndTime(true).WithIgnoreInvalidValues(IgnoreInvalidValues).WithIgnoreMissingValues(IgnoreMissingValues).WithPreviousSampleQueryPolicy(BaseExtendPreviousValue ? PreviousSampleQueryPolicy.AlwaysGetExistingEvenWhenAfterStartTime : PreviousSampleQueryPolicy.None).Build();
    }
}
