using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.ComputeMethods;

/// <summary>A filter to prepare input data samples for a time series.</summary>
public class TimeSeriesInputDataFilter
{
    internal TimeSeriesInputDataFilter(TimeSeriesInputDataFilterBuilder builder)
    {
        InputsDataSamples = builder.InputsDataSamples;
        TimeSeries = builder.TimeSeries;
        InputDataStartTime = builder.InputDataStartTime;
        InputDataEndTime = builder.InputDataEndTime;
        PreviousSampleQueryPolicy = builder.PreviousSampleQueryPolicy;
        IgnoreInvalidValues = builder.IgnoreInvalidValues;
        IgnoreMissingValues = builder.IgnoreMissingValues;
        IncludeDataSampleAtEndTime = builder.IncludeDataSampleAtEndTime;
        IncludeDataSampleAfterThePeriod = builder.IncludeDataSampleAfterThePeriod;
        FillSamplesBeforeWindowFromStartTime = builder.FillSamplesBeforeWindowFromStartTime;
    }

    /// <summary>Gets the input data samples.</summary>
    /// <value>The input data samples.</value>
    public TimeSeriesInputsDataSamples InputsDataSamples { get; }

    /// <summary>
    /// Gets the time series instance to extract samples from <see cref="InputsDataSamples" />.
    /// </summary>
    /// <value>The time series instance.</value>
    public TimeSeriesBase TimeSeries { get; }

    /// <summary>Gets the input data start time.</summary>
    /// <value>The input data start time.</value>
    public DateTime InputDataStartTime { get; }

    /// <summary>Gets the input data end time.</summary>
    /// <value>The input data end time.</value>
    public DateTime InputDataEndTime { get; }

    /// <summary>Gets a value indicating whether [ignore invalid values].</summary>
    /// <value><c>true</c> if [ignore invalid values]; otherwise, <c>false</c>.</value>
    [Obsolete("This flag is no longer used")]
    public bool IgnoreInvalidValues { get; }

    /// <summary>Gets a value indicating whether [ignore missing values].</summary>
    /// <value><c>true</c> if [ignore missing values]; otherwise, <c>false</c>.</value>
    [Obsolete("This flag is no longer used")]
    public bool IgnoreMissingValues { get; }

    /// <summary>Gets a value indicating whether include data sample at end time.</summary>
    /// <value><c>true</c> if [include data sample at end time]; otherwise, <c>false</c>.</value>
    public bool IncludeDataSampleAtEndTime { get; }

    /// <summary>Gets a value indicating whether include data sample after the period.</summary>
    /// <value><c>true</c> if [include data sample after the period]; otherwise, <c>false</c>.</value>
    public bool IncludeDataSampleAfterThePeriod { get; }

    /// <summary>Gets the query policy to retrieve previous sample.</summary>
    /// <value>The previous sample query policy.</value>
    public PreviousSampleQueryPolicy PreviousSampleQueryPolicy { get; }

    /// <summary>Gets a value indicating whether fill samples before window from start time.</summary>
    /// <value><c>true</c> if fill samples before window from start time; otherwise, <c>false</c>.</value>
    public bool FillSamplesBeforeWindowFromStartTime { get; }

    /// <summary>Filters the input data samples of the time series for the input window, extended with the samples around the period.</summary>
    /// <param name="legacyFiltering">if set to <c>true</c> invalid and missing samples are removed.</param>
    /// <returns>The filtered input data samples ordered by time.</returns>
    public IEnumerable<DataSample> FilterInputDataSamples(bool legacyFiltering)
    {
        // The extra samples are added before the legacy filtering so that they are filtered by the
        // same rules.
        var inputDataSamples = GetInputDataSamples().PrependSamplesBeforeStart(this, legacyFiltering)
                                                    .ExtendsBeforePeriodDataSample(this, () => GetFirstDataSampleBeforePeriod(legacyFiltering))
                                                    .ExtendsAfterPeriodDataSample(this, () => GetFirstDataSampleAfterPeriod(legacyFiltering));

        if (legacyFiltering)
        {
            inputDataSamples = inputDataSamples.IgnoreInvalidDataSamples(this)
                                                .IgnoreMissingDataSamples(this);
        }

        // Samples from before and after the window are appended out of order, so this final sort
        // restores time order.
        return inputDataSamples.OrderBy(o => o.Time);
    }

    private IEnumerable<DataSample> GetInputDataSamples()
    {
        // When it is set the window includes its end time; otherwise the end time is excluded.
        if (IncludeDataSampleAtEndTime)
        {
            return InputsDataSamples.Get(TimeSeries)
                                    .Where(a => a.Time >= InputDataStartTime && a.Time <= InputDataEndTime);
        }

        return InputsDataSamples.Get(TimeSeries)
                                .Where(a => a.Time >= InputDataStartTime && a.Time < InputDataEndTime);
    }

    private DataSample GetFirstDataSampleBeforePeriod(bool legacyFiltering)
    {
        // The search starts one second before the window start, so a sample exactly at the start
        // is not counted as before.
        var sampleBefore = InputsDataSamples.GetBefore(TimeSeries, InputDataStartTime.AddSeconds(-1));

        if (legacyFiltering)
        {
            sampleBefore = sampleBefore.IgnoreInvalidDataSamples(this)
                                        .IgnoreMissingDataSamples(this);
        }

        var firstSampleBefore = sampleBefore.OrderByDescending(o => o.Time)
                                            .FirstOrDefault();

        // The series is only queried when the loaded inputs hold no suitable sample before the
        // window.
        if (firstSampleBefore != null)
        {
            return firstSampleBefore;
        }

        var query = new InstantTimeSeriesQuery(InputDataStartTime.AddSeconds(-1));

        if (legacyFiltering && IgnoreInvalidValues)
            query.IsValid = true;

        if (legacyFiltering && IgnoreMissingValues)
            query.IsMissing = false;

        // This may return null when the series has no sample before the window.
        return TimeSeries.GetDataSampleInternal(query);
    }

    private DataSample GetFirstDataSampleAfterPeriod(bool legacyFiltering)
    {
        // This may return null when no sample after the window is loaded; the series itself is not
        // queried here.
        var sampleAfter = InputsDataSamples.GetAfter(TimeSeries, InputDataEndTime);

        if (legacyFiltering)
        {
            sampleAfter = sampleAfter.IgnoreInvalidDataSamples(this)
                                    .IgnoreMissingDataSamples(this);
        }

        return sampleAfter.OrderBy(o => o.Time)
                          .FirstOrDefault();
    }
}
