using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Defines common behaviors for a compute method to compute a <see cref="TimeSeries{TValue}"/>.
/// </summary>
/// <typeparam name="TValue">
/// The type of data contained in the <see cref="TimeSeries{TValue}"/> configured by
/// the derived compute method.
/// </typeparam>
[DataContract(Namespace = Em2sConstants.Em2sXmlNamespace, Name = "ComputeMethodBase{0}")]
public abstract class ComputeMethodBase<TValue> : ComputeMethodBase
{
    internal ComputeMethodBase()
    {
    }

    /// <summary>
    /// Gets the time series computed by this compute method.
    /// </summary>
    public TimeSeriesBase<TValue> TimeSeries
    {
        get;
        internal set;
    }

    /// <summary>
    /// Reads the feature flag synchronously through the service provider, throwing if no feature
    /// manager is registered.
    /// </summary>
    protected bool UseLegacyMissingAndInvalidManagementRule(IComputeContext context)
    {
        // GetService returns null when no feature manager is registered, and the next line then
        // fails.
        var featureManager = context.ServiceProvider.GetService<Microsoft.FeatureManagement.IFeatureManager>();
        return AsyncHelper.RunSynchronously(
            () => featureManager.IsEnabledAsync("LegacyMissingAndInvalidManagementRule"));
    }
}
