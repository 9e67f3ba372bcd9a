/*
 * Configuration element for a single excluded entry. Its required type attribute also serves as
 * the entry's key inside the excluded collection.
 */
using System.Configuration;

namespace FendaVia.Em2s.TimeSeries;

public class CachingTimeSeriesRepositoryExcludedElement : ConfigurationElement
{
    private const string TypeAttributeName = "type";

    public CachingTimeSeriesRepositoryExcludedElement()
    {
    }

    [ConfigurationProperty(TypeAttributeName, IsRequired = true, IsKey = true)]
    public string Type
    {
        get
        {
            return (string)this[TypeAttributeName];
        }
        set
        {
            this[TypeAttributeName] = value;
        }
    }
}
