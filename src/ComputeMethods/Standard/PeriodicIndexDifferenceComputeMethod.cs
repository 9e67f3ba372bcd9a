using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.DataAnnotations;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ComputeMethods;

namespace FendaVia.Em2s.ComputeMethods.Standard;

/// <summary>
/// Computes an index counter's increment over each period, adding IndexMaximum + 1 when the counter
/// is judged to have rolled over between the period's start and end.
/// </summary>
[DataContract(Namespace = "http://schemas.lordetro-env.example/aquadvanced/1.0.0")]
[LocalizableDisplayName(typeof(ComputeMethodResources), nameof(ComputeMethodResources.PeriodicIndexDifferenceComputeMethod))]
public class PeriodicIndexDifferenceComputeMethod : RecurrentComputeMethodBase<double>
{
    /// <summary>
    /// Rollover is assumed only when the start value is at least 90% of IndexMaximum and the end
    /// value at most 10% of it.
    /// </summary>
    private const double LowerThreshold = 0.1;
    private const double HigherThreshold = 0.9;

    public PeriodicIndexDifferenceComputeMethod()
    {
        IndexTimeSeriesReference = new EntityReference<ScalarTimeSeries>();
        IgnoreMissingValues = true;
    }

    /// <summary>The time serie of the index.</summary>
    [Required]
    public ScalarTimeSeries IndexTimeSeries
    {
        get { return IndexTimeSeriesReference.Instance; }
        set { IndexTimeSeriesReference.Instance = value; }
    }

    /// <summary>The maximum reached by the index.</summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(ComputeMethodResources), nameof(ComputeMethodResources.IndexMaximum))]
    public double IndexMaximum { get; set; }

    /// <summary>
    /// Samples up to MaxGap beyond each bound are loaded so the start and end values can be
    /// interpolated; with no MaxGap only the period itself is read.
    /// </summary>
    protected override TimeSpan TimeSpanBeforePeriod => MaxGap ?? TimeSpan.Zero;

    protected override TimeSpan TimeSpanAfterPeriod => MaxGap ?? TimeSpan.Zero;

    protected override PreviousSampleQueryPolicy PreviousSampleQueryPolicy =>
        PreviousSampleQueryPolicy.WhenNoSampleAtStartTime;

    protected override bool IncludeDataSampleAtEndTime => true;

    protected override bool IncludeDataSampleAfterThePeriod => true;

    protected override bool IncludeOutOfBoundSamplesOnEachStep => false;

    [DataMember(Name = "IndexTimeSeries")]
    [ConfigurationPersistable]
    [EntityReferenceRequired]
    [LocalizableDisplayName(typeof(ComputeMethodResources), nameof(ComputeMethodResources.IndexTimeSeries))]
    private EntityReference<ScalarTimeSeries> IndexTimeSeriesReference { get; set; }

    private double LowerIndexThreshold => IndexMaximum * LowerThreshold;

    private double HigherIndexThreshold => IndexMaximum * HigherThreshold;

    protected override DataSample<double> OnCompute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time,
        IComputeMethodContext computeContext)
    {
        var dataSamples = inputDataSamples.Get(IndexTimeSeries);
        // Under the newer rule, missing and invalid samples are dropped before searching, so
        // interpolation then bridges over them instead of yielding a missing result.
        if (!UseLegacyMissingAndInvalidManagementRule(computeContext))
        {
            dataSamples = this.FilterInvalidOrMissingSamples(dataSamples).ToArray();
        }

        // Both bounds must resolve to a usable value; if either is missing the whole period is
        // missing.
        var beginningDataSample = GetBeginningDataSample(dataSamples, computeContext.InputDataStartTime);
        if (beginningDataSample.IsMissing) return DataSample<double>.CreateMissing(time);

        var endingDataSample = GetEndingDataSample(dataSamples, computeContext.InputDataEndTime);
        if (endingDataSample.IsMissing) return DataSample<double>.CreateMissing(time);

        return ComputeResult(beginningDataSample, endingDataSample, time) ?? DataSample<double>.CreateMissing(time);
    }

    protected override void OnInitialize(IPeriodicComputeMethodConfiguration configuration)
    {
        base.OnInitialize(configuration);

        ConfigureInputData(configuration, IndexTimeSeries);
    }

    protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities,
        ITimeSeriesObjectDependencies dependencies)
    {
        base.OnInitializeDependencies(entities, dependencies);

        dependencies.RegisterInputs(IndexTimeSeries);
    }

    /// <summary>
    /// Returns the sample exactly at the start time, or else interpolates between the nearest
    /// samples on each side; returns missing if either side has no sample.
    /// </summary>
    private DataSample<double> GetBeginningDataSample(DataSample<double>[] dataSamples, DateTime inputDataStartTime)
    {
        var beginningDataSample = Array.Find(dataSamples, o => o.Time.Equals(inputDataStartTime));
        if (beginningDataSample != null)
        {
            return beginningDataSample;
        }

        // Find the latest sample _before_ the beginning time
        var dataSampleBeforeBeginning = dataSamples
            .Where(a => a.Time < inputDataStartTime)
            .OrderByDescending(o => o.Time)
            .FirstOrDefault();
        if (dataSampleBeforeBeginning is null)
        {
            return DataSample<double>.CreateMissing(inputDataStartTime);
        }

        // Find the earliest sample _after_ the beginning time
        var dataSampleAfterBeginning = dataSamples
            .Where(a => a.Time > inputDataStartTime)
            .OrderBy(o => o.Time)
            .FirstOrDefault();
        if (dataSampleAfterBeginning != null)
        {
            // Interpolate between the two samples we found lying before and after the beginning time
            return InterpolateDataSamples(dataSampleBeforeBeginning, dataSampleAfterBeginning, inputDataStartTime);
        }

        // No sample was found after the beginning time => missing sample
        return DataSample<double>.CreateMissing(inputDataStartTime);
    }

    /// <summary>
    /// Same rule as the beginning lookup, applied to the end time, which is included in the period.
    /// </summary>
    private DataSample<double> GetEndingDataSample(DataSample<double>[] dataSamples, DateTime inputDataEndTime)
    {
        var endingDataSample = Array.Find(dataSamples, o => o.Time.Equals(inputDataEndTime));
        if (endingDataSample != null)
        {
            return endingDataSample;
        }

        // Find the latest sample _before_ the end time
        var dataSampleBeforeEnd = dataSamples
            .Where(a => a.Time < inputDataEndTime)
            .OrderByDescending(o => o.Time)
            .FirstOrDefault();
        if (dataSampleBeforeEnd is null)
        {
            return DataSample<double>.CreateMissing(inputDataEndTime);
        }

        // Find the earliest sample _after_ the end time
        var dataSampleAfterEnd = dataSamples
            .Where(a => a.Time > inputDataEndTime)
            .OrderBy(o => o.Time)
            .FirstOrDefault();
        if (dataSampleAfterEnd != null)
        {
            // Interpolate between the two samples we found lying before and after the end time
            return InterpolateDataSamples(dataSampleBeforeEnd, dataSampleAfterEnd, inputDataEndTime);
        }

        // No sample was found after the end time => missing sample
        return DataSample<double>.CreateMissing(inputDataEndTime);
    }

    /// <returns>An ideal sample at the specified <paramref name="time"/>.</returns>
    private DataSample<double> InterpolateDataSamples(DataSample<double> firstDataSample,
        DataSample<double> lastDataSample, DateTime time)
    {
        // The neighbours may still be missing under the legacy rule, which does not filter them
        // out.
        if (firstDataSample.IsMissing || lastDataSample.IsMissing)
        {
            return DataSample<double>.CreateMissing(time);
        }

        var timeSpan = lastDataSample.Time - firstDataSample.Time;
        // Neighbours further apart than MaxGap are too far apart to interpolate between.
        if (MaxGap != null && timeSpan > MaxGap)
        {
            return DataSample<double>.CreateMissing(time);
        }

        // Without a rollover between the two neighbours, plain linear interpolation applies.
        if (!IsDataSamplesWithinTheLimitIndexThreshold(firstDataSample, lastDataSample))
        {
            return TimeSeriesAggregation.LinearInterpolation(time, [firstDataSample, lastDataSample]);
        }

        // Across a rollover the later value is unwrapped by adding IndexMaximum + 1, interpolated,
        // then wrapped back. Example with IndexMaximum 999: 950 then 50 becomes 950 then 1050; the
        // midpoint is 1000, which is returned as 1000 - 1000 = 0.
        var extraDataSample = lastDataSample.Value + IndexMaximum + 1;
        var interpolatedSample =
            TimeSeriesAggregation.LinearInterpolation(time, [firstDataSample, new DataSample<double>(lastDataSample.Time, extraDataSample)]);
        // An interpolated value at or below IndexMaximum falls before the wrap and needs no
        // correction.
        if (interpolatedSample.IsMissing || !(interpolatedSample.Value > IndexMaximum))
        {
            return interpolatedSample;
        }

        var value = interpolatedSample.Value - IndexMaximum - 1;
        return new DataSample<double>(interpolatedSample.Time, value);
    }

    /// <summary>
    /// Computes the index increment between the specified <paramref name="beginningDataSample"/> and
    /// <paramref name="endingDataSample"/>. When the beginning value is above the higher index threshold and the
    /// ending value is below the lower index threshold, the index is considered to have rolled over and
    /// <see cref="IndexMaximum"/> + 1 is added to the difference.
    /// </summary>
    /// <returns>An instance of <see cref="DataSample{T}"/> containing the increment index value.</returns>
    private DataSample<double> ComputeResult(DataSample<double> beginningDataSample, DataSample<double> endingDataSample,
        DateTime time)
    {
        // The result's quality is derived from both bound samples, whichever branch computes the
        // value.
        var resultQuality = DataSampleQualityMethod.Compute(new[] { beginningDataSample, endingDataSample });

        if (!IsDataSamplesWithinTheLimitIndexThreshold(beginningDataSample, endingDataSample))
        {
            return new DataSampleBuilder<double>(time, endingDataSample.Value - beginningDataSample.Value)
                .WithQuality(resultQuality)
                .Build();
        }

        // Example with IndexMaximum 999: a start of 950 and an end of 50 gives 50 - 950 + 1000 =
        // 100.
        return new DataSampleBuilder<double>(time, endingDataSample.Value - beginningDataSample.Value + IndexMaximum + 1)
            .WithQuality(resultQuality)
            .Build();
    }

    private bool IsDataSamplesWithinTheLimitIndexThreshold(IDataSample<double> beginningDataSample,
        IDataSample<double> endingDataSample)
    {
        // With IndexMaximum at 0 both thresholds are 0, so only a start of at least 0 and an end
        // of at most 0 count as a rollover.
        return beginningDataSample.Value >= HigherIndexThreshold && endingDataSample.Value <= LowerIndexThreshold;
    }
}
