using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.DataAnnotations;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ComputeMethods;

namespace FendaVia.Em2s.ComputeMethods.Aggregation;

/// <summary>
/// Applies an <see cref="AggregateType">aggregation compute method</see> on one or more
/// time series and exports the result to one or more output time series.
/// The implementation of the method is very similar to a <see cref="PeriodicAggregationComputeMethodBase" />
/// but with a <see cref="ResetTimeSeries" /> time series which is used to reset the aggregation
/// each time this time series has a non-missing and valid sample.
/// </summary>
[DataContract(Namespace = "http://schemas.lordetro-env.com/aquadvanced/1.0.0")]
[LocalizableDisplayName(typeof(ComputeMethodResources), "PeriodicAggregationWithResetComputeMethod")]
[MetadataTag("ac:generic")]
[MetadataTag("ac:time-based")]
public class PeriodicAggregationWithResetComputeMethod : PeriodicAggregationComputeMethodBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PeriodicAggregationWithResetComputeMethod" /> class.
    /// </summary>
    public PeriodicAggregationWithResetComputeMethod() : base()
    {
        // The false argument is passed to the reference constructor here, whereas the instant
        // method uses the parameterless one.
        ResetTimeSeriesReference = new EntityReference<ScalarTimeSeries>(false);
    }

    /// <summary>
    /// Gets or sets the reset time series.
    /// </summary>
    /// <value>
    /// The reset time series.
    /// </value>
    [Required]
    public ScalarTimeSeries ResetTimeSeries
    {
        get => ResetTimeSeriesReference.Instance;
        set => ResetTimeSeriesReference.Instance = value;
    }

    [DataMember(Name = "ResetTimeSeries")]
    [ConfigurationPersistable]
    [EntityReferenceRequired]
    [LocalizableDisplayName(typeof(ComputeMethodResources), "ResetTimeSeries")]
    private EntityReference<ScalarTimeSeries> ResetTimeSeriesReference { get; set; }

    protected override void OnInitialize(IPeriodicComputeMethodConfiguration configuration)
    {
        base.OnInitialize(configuration);

        ConfigureResetTimeSeriesInputData(configuration, ResetTimeSeries);
    }

    protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
    {
        base.OnInitializeDependencies(entities, dependencies);
        dependencies.RegisterInputs(ResetTimeSeries);
    }

    protected override IComputeMethodContext PrepareComputeMethodContext(IPeriodicComputeContext context, DateTime time)
    {
        var computeMethodContext = base.PrepareComputeMethodContext(context, time);
        var timeSeries = ResetTimeSeries;
        // The reset lookup is made one second before the end time, so a reset exactly at the end
        // is not found and does not clear the aggregate for this step. Only non-missing, valid
        // samples count as resets.
        var dataSample = timeSeries.GetDataSample(new InstantTimeSeriesQuery(computeMethodContext.InputDataEndTime.AddSeconds(-1.0)) { IsMissing = false, IsValid = true });
        // Without any reset, the start falls back to one second after the minimum UTC time in
        // seconds, so everything since the start of the series is aggregated.
        var lastResetTime = dataSample != null && !dataSample.IsMissing ? dataSample.Time : DateTimeHelper.UtcMinValueInSeconds.AddSeconds(1.0);
        // The base period start is replaced by the last reset time; the end stays the period end.
        return new ComputeMethodContext(computeMethodContext.ServiceProvider, lastResetTime, computeMethodContext.InputDataEndTime);
    }

    protected override TimeSeriesInputDataFilter BuildTimeSeriesInputDataFilter(TimeSeriesBase timeSeries, TimeSeriesInputsDataSamples inputDataSamples, DateTime startTime, DateTime endTime)
    {
        // Missing samples before the window are filled from the start time, so the aggregate
        // starts cleanly at the last reset even when that lies before the loaded window.
        return new TimeSeriesInputDataFilterBuilder(timeSeries, inputDataSamples, startTime, endTime).WithIgnoreInvalidValues(IgnoreInvalidValues).WithIgnoreMissingValues(IgnoreMissingValues).WithIncludeDataSampleAtEndTime(IncludeDataSampleAtEndTime).WithIncludeDataSampleAfterThePeriod(IncludeDataSampleAfterThePeriod).WithFillSamplesBeforeWindowFromStartTime(true).Build();
    }

    /// <summary>
    /// Configures for the specified time series the amount of data required in each time window using the specified compute method configuration.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <param name="timeSeries">The time series.</param>
    private void ConfigureResetTimeSeriesInputData(IPeriodicComputeMethodConfiguration configuration, ScalarTimeSeries timeSeries)
    {
        var timeSpan = GetBeforeTimeSpanForInputWindow(configuration.ServiceProvider);
        // The reset series is read over a span before the window, and the sample at the beginning
        // is kept, so that a reset lying before the current period can still be located.
        configuration.SetupInputWindow(timeSeries).TakeBefore(timeSpan).IncludeBeginningDataSample();
    }
}
