/*
 * Defines a configuration element for a caching time series repository. It holds how long data
 * samples stay cached, read as a TimeSpan attribute, and a nested "excluded" collection of type
 * entries.
 */
using System.Configuration;

namespace FendaVia.Em2s.TimeSeries;

public sealed class CachingTimeSeriesRepositoryElement : ConfigurationElement
{
    public const string ExcludedElementName = "excluded";
    private const string DataSamplesCacheDurationAttribute = "dataSamplesCacheDuration";
    private const string DataSamplesCacheDurationDefaultValue = "1.00:00:00";

    public CachingTimeSeriesRepositoryElement()
    {
    }

    /// <summary>
    /// If the attribute is absent, the default "1.00:00:00" parses as one day. The validator
    /// rejects negative durations but accepts zero.
    /// </summary>
    [ConfigurationProperty(DataSamplesCacheDurationAttribute, DefaultValue = DataSamplesCacheDurationDefaultValue)]
    [TimeSpanValidator(MinValueString = "0.00:00:00")]
    public TimeSpan DataSamplesCacheDuration
    {
        get
        {
            return (TimeSpan)this[DataSamplesCacheDurationAttribute];
        }
        set
        {
            this[DataSamplesCacheDurationAttribute] = value;
        }
    }

    /// <summary>
    /// The child element is named "excluded" and holds the exclude entries.
    /// </summary>
    [ConfigurationProperty(ExcludedElementName)]
    public CachingTimeSeriesRepositoryExcludedElementCollection Excluded => (CachingTimeSeriesRepositoryExcludedElementCollection)this[ExcludedElementName];
}
