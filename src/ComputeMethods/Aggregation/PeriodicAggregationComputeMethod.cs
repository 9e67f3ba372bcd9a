using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ComputeMethods;

namespace FendaVia.Em2s.ComputeMethods.Aggregation;

/// <summary>
/// Applies an <see cref="AggregationComputeMethodBase">aggregation compute method</see> on a time series and exports the result to one or more output time series.
/// </summary>
[DataContract(Namespace = "http://schemas.lordetro-env.com/aquadvanced/1.0.0")]
[LocalizableDisplayName(typeof(ComputeMethodResources), "PeriodicAggregationComputeMethod")]
[MetadataTag("ac:generic")]
[MetadataTag("ac:time-based")]
public class PeriodicAggregationComputeMethod : PeriodicAggregationComputeMethodBase, IMethodWithPreviousValueExtension
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PeriodicAggregationComputeMethod" /> class.
    /// </summary>
    public PeriodicAggregationComputeMethod()
    {
    }

    /// <summary>
    /// Use the last sample, if any, from before the start time
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(ComputeMethodResources), "ExtendPreviousValue")]
    public bool ExtendPreviousValue
    {
        // This property stores nothing itself; it exposes the base flag so the setting is
        // serialized under this name and read by the base class logic.
        get => BaseExtendPreviousValue;
        set => BaseExtendPreviousValue = value;
    }
}
