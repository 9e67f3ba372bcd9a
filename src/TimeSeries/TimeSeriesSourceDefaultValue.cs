namespace FendaVia.Em2s.TimeSeries;

using System.Runtime.Serialization;
using Configuration;

/// <summary>
/// Represents the default value of a time series source.
/// </summary>
[DataContract(Name = "TimeSeriesSourceDefaultValueOf{0}", Namespace = Em2sConstants.Em2sXmlNamespace)]
[LocalizableDisplayName(typeof(TimeSeriesUIResources), nameof(TimeSeriesUIResources.DefaultSample))]
public sealed class TimeSeriesSourceDefaultValue<TValue>
{
    /// <summary>
    /// Gets or sets the default sample value.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesUIResources), nameof(TimeSeriesUIResources.DefaultSampleValue))]
    public TValue? Value { get; set; }
}
