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

/// <summary>
/// Resamples a time series with duration periods at default tick.
/// </summary>
[DataContract(Namespace = "http://schemas.operator.example/aquadvanced/1.0.0")]
[LocalizableDisplayName(typeof(ComputeMethodResources), nameof(ComputeMethodResources.ResamplingComputeMethod))]
public class ResamplingComputeMethod : RecurrentComputeMethodBase<double>, IMethodWithPreviousValueExtension
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ResamplingComputeMethod" /> class.
    /// </summary>
    public ResamplingComputeMethod()
    {
        InputTimeSeriesReference = new EntityReference<ScalarTimeSeries>();
    }

    /// <summary>
    /// Gets or sets the input time series.
    /// </summary>
    /// <value>The input time series.</value>
    public ScalarTimeSeries InputTimeSeries
    {
        get => InputTimeSeriesReference.Instance;
        set => InputTimeSeriesReference.Instance = value;
    }

    /// <summary>
    /// Gets or sets the type of the re sampling.</summary>
    /// <value>The type of the re sampling.</value>
    /// <see cref="ResamplingType" />
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(ComputeMethodResources), nameof(ComputeMethodResources.ResamplingComputeMethod_ResamplingType))]
    public ResamplingType ResamplingType { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to extend the previous value of source time series to the first sample.
    /// </summary>
    /// <value>
    /// <b>true</b> if extending the previous value of source time series to the first sample; otherwise, <b>false</b>.
    /// </value>
    public bool ExtendPreviousValue
    {
        get => BaseExtendPreviousValue;
        set => BaseExtendPreviousValue = value;
    }

    /// <summary>
    /// For PreviousValue, data is read back by MaxGap, rounded to seconds, so that a sample up to
    /// that age can be carried forward. NextValue does not look back.
    /// </summary>
    protected override TimeSpan TimeSpanBeforePeriod
    {
        get
        {
            if (ResamplingType == ResamplingType.NextValue)
            {
                return TimeSpan.Zero;
            }

            if (!MaxGap.HasValue)
            {
                return TimeSpan.Zero;
            }

            return TimeSpanHelper.RoundToSeconds(MaxGap.Value);
        }
    }

    /// <summary>
    /// This mirrors the window before the period. For NextValue, data is read forward by MaxGap to
    /// find the following sample. PreviousValue does not look ahead.
    /// </summary>
    protected override TimeSpan TimeSpanAfterPeriod
    {
        get
        {
            if (ResamplingType == ResamplingType.PreviousValue)
            {
                return TimeSpan.Zero;
            }

            if (!MaxGap.HasValue)
            {
                return TimeSpan.Zero;
            }

            return TimeSpanHelper.RoundToSeconds(MaxGap.Value);
        }
    }

    /// <summary>
    /// The sample just after the period is always included, so the last step can still be resolved.
    /// </summary>
    protected override bool IncludeDataSampleAfterThePeriod => true;

    protected override bool IncludeOutOfBoundSamplesOnEachStep => false;

    /// <summary>
    /// Only PreviousValue needs the sample before the period. For NextValue, querying it would be
    /// wasted work.
    /// </summary>
    protected override PreviousSampleQueryPolicy PreviousSampleQueryPolicy
        => ResamplingType == ResamplingType.NextValue ? PreviousSampleQueryPolicy.None : PreviousSampleQueryPolicy.Always;

    /// <summary>
    /// Gets the input time series reference.
    /// </summary>
    /// <value>The input time series reference.</value>
    [DataMember(Name = nameof(InputTimeSeries))]
    [ConfigurationPersistable]
    [NotEmpty]
    [LocalizableDisplayName(typeof(ComputeMethodResources), nameof(ComputeMethodResources.InputTimeSeries))]
    private EntityReference<ScalarTimeSeries> InputTimeSeriesReference { get; set; }


    /// <summary>
    /// Resamples the input at the period time from the latest sample at or before it and the
    /// earliest sample at or after it, as <see cref="ResamplingType"/> says. When the sample after
    /// is lacking and previous values are extended, the previous value is taken instead.
    /// </summary>
    /// <param name="inputDataSamples">The prepared input data samples.</param>
    /// <param name="time">The period time.</param>
    /// <param name="computeContext">The prepared compute context.</param>
    /// <returns>The resampled data sample.</returns>
    protected override DataSample<double> OnCompute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IComputeMethodContext computeContext)
    {
        IEnumerable<DataSample<double>> dataSamples = inputDataSamples.Get(InputTimeSeries);
        if (!UseLegacyMissingAndInvalidManagementRule(computeContext))
        {
            dataSamples = this.FilterInvalidOrMissingSamples(dataSamples);
        }

        var samples = dataSamples.ToArray();
        var firstSample = samples.LastOrDefault(sample => sample.Time <= time);
        var secondSample = samples.FirstOrDefault(sample => sample.Time >= time);

        var resamplingType = ResamplingType;
        if (resamplingType != ResamplingType.PreviousValue && secondSample is null && ExtendPreviousValue)
        {
            resamplingType = ResamplingType.PreviousValue;
        }

        // Each type needs its own neighbours: the previous value the sample before, the next
        // value the sample after, and the interpolation both (one sample at the time will do).
        var lacksNeighbour = resamplingType switch
        {
            ResamplingType.PreviousValue => firstSample is null,
            ResamplingType.NextValue => secondSample is null,
            _ => firstSample is null || secondSample is null,
        };

        if (lacksNeighbour)
        {
            return DataSample<double>.CreateMissing(time);
        }

        return TimeSeriesAggregation.Resample(resamplingType, time, firstSample, secondSample, MaxGap);
    }

    /// <summary>
    /// Raises the <see cref="E:Initialize" /> event.
    /// </summary>
    /// <param name="configuration">Compute method configuration.</param>
    protected override void OnInitialize(IPeriodicComputeMethodConfiguration configuration)
    {
        base.OnInitialize(configuration);

        // The input data is configured after the base initialization. This order assumes the base
        // class sets up the periodic state first.
        ConfigureInputData(configuration, InputTimeSeries);
    }

    /// <summary>
    /// Called when dependencies are initialized.
    /// </summary>
    /// <param name="entities">The entities.</param>
    /// <param name="dependencies">The dependencies.</param>
    protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities,
                                                        ITimeSeriesObjectDependencies dependencies)
    {
        base.OnInitializeDependencies(entities, dependencies);

        // The input is registered as a dependency, so this method is recomputed when the input
        // series changes.
        dependencies.RegisterInputs(InputTimeSeries);
    }
}
