/*
 * Base for compute methods that produce one sample at the requested time. Each call is routed
 * either to the newer context-aware Compute or to the obsolete two-argument Compute. The route is
 * learned on the first call: the base legacy Compute only records that it was not overridden, and
 * from then on the newer method is used. Initialization stores the configuration and then hands
 * derived classes its instant-specific view.
 */
using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Represents the base class of all instant compute method (see <see cref="TimeSeriesComputeType.Instant"/>).
/// </summary>
/// <typeparam name="TValue">
/// The type of value computed by this method.
/// </typeparam>
[DataContract(Namespace = Em2sConstants.Em2sXmlNamespace, Name = "InstantComputeMethodBase{0}")]
public abstract class InstantComputeMethodBase<TValue> : ComputeMethodBase<TValue>
{
    /// <summary>
    /// Set once the base legacy Compute has run, which means no derived class replaced it. Nothing
    /// shown here resets it afterwards.
    /// </summary>
    private bool newComputeMethodOverride;

    protected InstantComputeMethodBase()
    {
    }

    public virtual DataSample<TValue> Compute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IInstantComputeContext computeContext)
    {
        ValidationHelper.IsNotNull(inputDataSamples, nameof(inputDataSamples));
        ValidationHelper.IsUtcDateTime(time, nameof(time));
        ValidationHelper.HasNoMillisecond(time, nameof(time));
        ValidationHelper.IsNotNull(computeContext, nameof(computeContext));

        // Thrown when a derived class overrides neither Compute, whether this method is called
        // directly or through ComputeInternal.
        throw new NotImplementedException(
            StringHelper.FormatCurrentCulture(TimeSeriesResources.NoInstantComputeMethodHasBeenOverride, GetType().Name));
    }

    internal override DataSample ComputeInternal(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IComputeContext computeContext)
    {
        // A disabled series yields a missing sample at the requested time, and no Compute override
        // is called.
        if (TimeSeries.IsDisabled)
        {
            return DataSample<TValue>.CreateMissing(time);
        }

        if (newComputeMethodOverride)
        {
            return Compute(inputDataSamples, time, (IInstantComputeContext)computeContext);
        }

        var timeSeriesInputsDataSample = new TimeSeriesInputsDataSample(inputDataSamples.DataSamples);
        var computedDataSample = Compute(timeSeriesInputsDataSample, time);

        // If the legacy call has just set the flag, its placeholder missing sample is discarded
        // and the newer Compute runs. Otherwise the derived class's legacy result is returned.
        return newComputeMethodOverride ? Compute(inputDataSamples, time, (IInstantComputeContext)computeContext) : computedDataSample;
    }

    internal sealed override void Initialize(ComputeMethodConfigurationBase configuration)
    {
        base.Initialize(configuration);
        // The cast requires the configuration to implement IInstantComputeMethodConfiguration, as
        // InstantComputeMethodConfiguration does.
        OnInitialize((IInstantComputeMethodConfiguration)configuration);
    }

    protected virtual void OnInitialize(IInstantComputeMethodConfiguration configuration)
    {
        ValidationHelper.IsNotNull(configuration, nameof(configuration));
    }

    [Obsolete("Override the public Compute(TimeSeriesInputsDataSample, DateTime, IComputeContext) instead")]
    protected virtual DataSample<TValue> Compute(TimeSeriesInputsDataSample dataSamples, DateTime time)
    {
        ValidationHelper.IsNotNull(dataSamples, nameof(dataSamples));
        ValidationHelper.IsUtcDateTime(time, nameof(time));
        ValidationHelper.HasNoMillisecond(time, nameof(time));

        newComputeMethodOverride = true;

        return DataSample<TValue>.CreateMissing(time);
    }
}
