using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.DataAnnotations;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ComputeMethods;

namespace FendaVia.Em2s.ComputeMethods;

/// <summary>Base compute method for a primary time series that depends on other time series.</summary>
/// <typeparam name="TValue">The type of the t value.</typeparam>
/// <seealso cref="PeriodicComputeMethodBase{TValue}"/>
[DataContract(Name = "RecurrentComputeMethodBase{0}", Namespace = "http://schemas.fendavia.example/em2s/1.0.0")]
public abstract class RecurrentComputeMethodBase<TValue> : PeriodicComputeMethodBase<TValue>, IMethodWithInvalidAndMissingFiltering
{
    /// <summary>
    /// Built lazily on first use and then reused, so changes to Period, TimeWindow or
    /// TimeWindowOffset after that first use are not seen by this instance.
    /// </summary>
    private IPeriodicTimeWindowCalendar periodicTimeWindowCalendar;

    /// <summary>Gets or sets a value indicating whether to ignore invalid values.</summary>
    /// <value><c>true</c> if ignore invalid values; otherwise, <c>false</c>.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.IgnoreInvalidValues))]
    public bool IgnoreInvalidValues { get; set; }

    /// <summary>Gets or sets a value indicating whether to ignore missing values.</summary>
    /// <value><c>true</c> if ignore missing values; otherwise, <c>false</c>.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.IgnoreMissingValues))]
    public bool IgnoreMissingValues { get; set; }

    /// <summary>Gets or sets the maximum seconds(s) to interpolate between 2 successive inputs.</summary>
    /// <value>The maximum seconds(s) to interpolate between 2 successive inputs.</value>
    [DataMember]
    [ConfigurationPersistable]
    [PositiveTimeSpan(AllowZero = false)]
    [LocalizableDisplayName(typeof(ComputeMethodResources), nameof(ComputeMethodResources.MaxGap))]
    public virtual TimeSpan? MaxGap { get; set; }

    /// <summary>Gets or sets the period.</summary>
    /// <value>The period.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Period))]
    [Required]
    public virtual RecurringPeriodConfiguration Period { get; set; }

    /// <summary>Gets or sets the length of the time window used for compute.</summary>
    /// <value>The length of the time window.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.TimeWindow))]
    public virtual TimePeriod TimeWindow { get; set; }

    /// <summary>Gets or sets the offset used to shift the start of time window.</summary>
    /// <value>The time window offset.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.TimeWindowOffset))]
    public virtual TimePeriodOffset TimeWindowOffset { get; set; }

    /// <summary>Gets or sets a value indicating whether [extend latest value for empty time series].</summary>
    /// <value><c>true</c> if [extend latest value for empty time series]; otherwise, <c>false</c>.</value>
    [Obsolete("Please use BaseExtendPreviousValue property instead.")]
    public bool ExtendLatestValueForEmptyTimeSeries
    {
        get => BaseExtendPreviousValue;
        set => BaseExtendPreviousValue = value;
    }

    /// <summary>Gets or sets a value indicating whether [base extend previous value].</summary>
    /// <value><c>true</c> if [base extend previous value]; otherwise, <c>false</c>.</value>
    public bool BaseExtendPreviousValue { get; set; }

    /// <summary>
    /// Gets the query policy to retrieve previous sample.
    /// Defaults to None. Must override to change.
    /// </summary>
    /// <value>The previous sample query policy.</value>
    protected virtual PreviousSampleQueryPolicy PreviousSampleQueryPolicy => PreviousSampleQueryPolicy.None;

    /// <summary>
    /// Gets a value indicating whether [include data sample at end time] when retrieving input time series.
    /// Defaults to false. Must override to change.
    /// </summary>
    /// <value><c>true</c> if [include data sample at end time]; otherwise, <c>false</c>.</value>
    protected virtual bool IncludeDataSampleAtEndTime => false;

    /// <summary>Gets a value indicating whether [include data sample after the period].</summary>
    /// <value><c>true</c> if [include data sample after the period]; otherwise, <c>false</c>.</value>
    protected virtual bool IncludeDataSampleAfterThePeriod => false;

    /// <summary>Gets the time span before the period if input inter-ceeds period.</summary>
    /// <value>The time span before the period.</value>
    protected virtual TimeSpan TimeSpanBeforePeriod => TimeSpan.Zero;

    /// <summary>Gets the time span after the period if input inter-ceeds period.</summary>
    /// <value>The time span after the period.</value>
    protected virtual TimeSpan TimeSpanAfterPeriod => TimeSpan.Zero;

    /// <summary>
    /// When set to false, it will fetch from input start and end time. When true it will use TimeSpanBeforePeriod and TimeSpanAfterPeriod.
    /// Defaults to true. Can override it to change.
    /// </summary>
    /// <value><c>true</c> if [include out of bound samples on each step]; otherwise, <c>false</c>.</value>
    protected virtual bool IncludeOutOfBoundSamplesOnEachStep => true;

    /// <inheritdoc />
    public sealed override DataSample<TValue> Compute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IPeriodicComputeContext computeContext)
    {
        // The context is prepared first because the input filtering below reads its
        // InputDataStartTime and InputDataEndTime.
        var contextFinal = PrepareComputeMethodContext(computeContext, time);
        var inputDataSamplesFinal = PrepareInputsDataSamples(inputDataSamples, contextFinal);

        // OnCompute only ever receives the filtered samples and the prepared context, never the
        // raw inputs.
        return OnCompute(inputDataSamplesFinal, time, contextFinal);
    }

    /// <summary>Called to perform the computation for a compute step within the period when override in derived classes.</summary>
    /// <param name="inputDataSamples">The prepared input data sample for all input time series.</param>
    /// <param name="time">The end time for the current calendar compute interval.</param>
    /// <param name="computeContext">The prepared compute context instance.</param>
    /// <returns>A data sample generated for this compute step.</returns>
    protected abstract DataSample<TValue> OnCompute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IComputeMethodContext computeContext);

    /// <summary>Builds the time series input data filter.</summary>
    /// <param name="timeSeries">The time series.</param>
    /// <param name="inputDataSamples">The input data samples.</param>
    /// <param name="startTime">The start time.</param>
    /// <param name="endTime">The end time.</param>
    /// <returns>The instance of a <see cref="TimeSeriesInputDataFilter"/>.</returns>
    protected virtual TimeSeriesInputDataFilter BuildTimeSeriesInputDataFilter(TimeSeriesBase timeSeries, TimeSeriesInputsDataSamples inputDataSamples, DateTime startTime, DateTime endTime)
    {
        var builder = new TimeSeriesInputDataFilterBuilder(timeSeries, inputDataSamples, startTime, endTime);

        // Invalid and missing flags are always passed to the filter, but they only take effect
        // when legacy filtering is on.
        return builder.WithPreviousSampleQueryPolicy(PreviousSampleQueryPolicy)
                      .WithIgnoreInvalidValues(IgnoreInvalidValues)
                      .WithIgnoreMissingValues(IgnoreMissingValues)
                      .WithIncludeDataSampleAtEndTime(IncludeDataSampleAtEndTime)
                      .WithIncludeDataSampleAfterThePeriod(IncludeDataSampleAfterThePeriod)
                      .Build();
    }

    /// <summary>Prepare the compute context for a step compute.
    /// This implementation will create a <see cref="ComputeMethodContext"/> instance
    /// and set the <see cref="IComputeMethodContext.InputDataStartTime"/>
    /// and <see cref="IComputeMethodContext.InputDataEndTime"/>
    /// from the periodic time window calendar.
    /// Override to add additional properties before computing a step.</summary>
    /// <param name="context">The context.</param>
    /// <param name="time">The compute step time.</param>
    /// <returns>The instance of the compute context.</returns>
    protected virtual IComputeMethodContext PrepareComputeMethodContext(IPeriodicComputeContext context, DateTime time)
    {
        // The calendar turns the step time into the input window bounds using Period, TimeWindow
        // and TimeWindowOffset.
        var calendarTimewindow = GetPeriodicTimeWindowCalendar(context.ServiceProvider);

        return new ComputeMethodContext(context.ServiceProvider, calendarTimewindow.GetInputDataStartTime(time), calendarTimewindow.GetInputDataEndTime(time));
    }

    /// <summary>Prepares the input data samples for a step compute.
    /// This implementation will call <see cref="BuildTimeSeriesInputDataFilter"/> to compute the filter,
    /// then it will call <see cref="TimeSeriesInputDataFilter.FilterInputDataSamples(bool)"/> to generate the prepared input data samples.</summary>
    /// <param name="timeSeries">The time series.</param>
    /// <param name="inputDataSamples">All the input data samples for this run.</param>
    /// <param name="computeContext">The compute context.</param>
    /// <returns>The instance of prepared input data samples.</returns>
    protected virtual ITimeSeriesDataSamples PrepareInputDataSamples(TimeSeriesBase timeSeries, TimeSeriesInputsDataSamples inputDataSamples, IComputeMethodContext computeContext)
    {
        var startTime = computeContext.InputDataStartTime;
        var endTime = computeContext.InputDataEndTime;

        // When this is false the window is exactly the calendar window, and the before and after
        // spans are ignored here.
        if (IncludeOutOfBoundSamplesOnEachStep)
        {
            // Example: a window of 10:00 to 11:00 with a 5 minute span before and a 10 minute span
            // after becomes 09:55 to 11:10.
            startTime -= TimeSpanBeforePeriod;
            endTime += TimeSpanAfterPeriod;
        }

        // Use legacy missing and invalid management rule
        var legacyFiltering = UseLegacyMissingAndInvalidManagementRule(computeContext);

        var filter = BuildTimeSeriesInputDataFilter(timeSeries, inputDataSamples, startTime, endTime);

        // The cast assumes the series is an ITimeSeries of TValue; any other input series type
        // throws InvalidCastException.
        return new TimeSeriesDataSamples<TValue>((ITimeSeries<TValue>)timeSeries, filter.FilterInputDataSamples(legacyFiltering).Cast<DataSample<TValue>>());
    }

    /// <summary>Configures the input data.
    /// By default will combine <see cref="GetBeforeTimeSpanForInputWindow"/> and <see cref="GetAfterTimeSpanForInputWindow"/>.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <param name="timeSeries">The time series.</param>
    protected void ConfigureInputData(IPeriodicComputeMethodConfiguration configuration, ScalarTimeSeries timeSeries)
    {
        // Both spans are measured from one fixed reference run time, so they are the widest window
        // reach around any run time.
        var beforeTimeSpan = GetBeforeTimeSpanForInputWindow(configuration.ServiceProvider);
        var afterTimeSpan = GetAfterTimeSpanForInputWindow(configuration.ServiceProvider);

        // The beginning and ending samples are requested as well, so the filter can add the
        // nearest sample outside the window.
        configuration.SetupInputWindow(timeSeries)
                     .TakeBefore(beforeTimeSpan)
                     .TakeAfter(afterTimeSpan)
                     .IncludeBeginningDataSample()
                     .IncludeEndingDataSample();
    }

    /// <summary>Concatenates to input samples by applying an additional filter for invalid and missing samples if <paramref name="legacyFiltering"/> is false.</summary>
    /// <param name="timeSeriesList">The time series list.</param>
    /// <param name="inputDataSamples">The input samples.</param>
    /// <param name="legacyFiltering">if set to false will filter for invalid and missing samples.</param>
    /// <returns>The list of input samples.</returns>
    protected IEnumerable<DataSample<TValue>> ConcatenateDataSamples(IEnumerable<TimeSeriesBase<TValue>> timeSeriesList, TimeSeriesInputsDataSamples inputDataSamples, bool legacyFiltering)
    {
        // Series that have no samples in the inputs return null and are skipped instead of failing
        // SelectMany.
        var list = timeSeriesList.Select(inputDataSamples.Get<TValue>)
                                 .Where(samples => samples != null)
                                 .SelectMany(samples => samples);
        // With legacy filtering the filter has already removed invalid and missing samples, so
        // they are only removed here otherwise.
        return legacyFiltering ? list : this.FilterInvalidOrMissingSamples(list);
    }

    /// <summary>Called to initialize the compute method after configuration is generated from the user interface. Able to modify the metadata and configuration based on fields from this class.</summary>
    /// <param name="configuration">An instance of the configuration for the compute method.</param>
    protected override void OnInitialize(IPeriodicComputeMethodConfiguration configuration)
    {
        // The period of the configuration comes from the same cached calendar that the steps use
        // to work out their windows.
        configuration.SetupPeriod(GetPeriodicTimeWindowCalendar(configuration.ServiceProvider).Calendar);
    }

    /// <summary>Calculates the length of time after the current run time that inputs should include.</summary>
    /// <param name="serviceProvider">The service provider.</param>
    /// <returns>The instance of time span.</returns>
    protected TimeSpan GetAfterTimeSpanForInputWindow(IServiceProvider serviceProvider)
    {
        // We use a computation date of 5th of January 2020 which corresponds to a Sunday.
        // This will allow us to compute instance shifted by a week.
        var computeTime = new DateTime(2020, 1, 5).ToUniversalTime();
        var periodCalendar = GetPeriodicTimeWindowCalendar(serviceProvider);
        var currentRunTime = periodCalendar.Calendar.GetCurrent(computeTime);
        var inputDataEndTime = periodCalendar.GetInputDataEndTime(currentRunTime);

        // A window that ends at or before the run time needs nothing after the run time beyond the
        // extra span.
        if (inputDataEndTime.Ticks <= currentRunTime.Ticks)
        {
            return TimeSpanAfterPeriod;
        }

        // Example: run time 00:00 and input end 02:00 with a 30 minute span after gives 2 h 30
        // min.
        return new TimeSpan(inputDataEndTime.Ticks - currentRunTime.Ticks).Add(TimeSpanAfterPeriod);
    }

    /// <summary>Calculate the length of time before the current run time that inputs should include.</summary>
    /// <param name="serviceProvider">The service provider.</param>
    /// <returns>The instance of time span.</returns>
    protected TimeSpan GetBeforeTimeSpanForInputWindow(IServiceProvider serviceProvider)
    {
        // We use a computation date of 5th of January 2020 which corresponds to a Sunday.
        // This will allow us to compute instance shifted by a week.
        var computeTime = new DateTime(2020, 1, 5).ToUniversalTime();
        var periodCalendar = GetPeriodicTimeWindowCalendar(serviceProvider);
        var currentRunTime = periodCalendar.Calendar.GetCurrent(computeTime);
        var getInputDataStartTimeForTest = periodCalendar.GetInputDataStartTime(currentRunTime);

        // A window that starts at or after the run time needs nothing before the run time beyond
        // the extra span.
        if (getInputDataStartTimeForTest.Ticks >= currentRunTime.Ticks)
        {
            return TimeSpanBeforePeriod;
        }

        // Example: run time 00:00 and input start one day earlier with a 1 hour span before gives
        // 25 h.
        return new TimeSpan(currentRunTime.Ticks - getInputDataStartTimeForTest.Ticks).Add(TimeSpanBeforePeriod);
    }

    private TimeSeriesInputsDataSamples PrepareInputsDataSamples(TimeSeriesInputsDataSamples inputDataSamples, IComputeMethodContext computeContext)
    {
        // Each input series is filtered on its own, but it still gets the full input set so it can
        // find samples around the window.
        return new TimeSeriesInputsDataSamples(inputDataSamples.DataSamples.Select(ds => (ITimeSeriesDataSamples)PrepareInputDataSamples(ds.Key, inputDataSamples, computeContext)));
    }

    /// <summary>
    /// The ITimeService is read from the provider given on the first call only, and later providers
    /// are ignored.
    /// </summary>
    private IPeriodicTimeWindowCalendar GetPeriodicTimeWindowCalendar(IServiceProvider serviceProvider)
        => periodicTimeWindowCalendar ?? (periodicTimeWindowCalendar = new PeriodicTimeWindowCalendar(Period?.Build(), TimeWindow, TimeWindowOffset, serviceProvider.GetService<ITimeService>()));
}
