/*
 * Collection of excluded-type entries. Its items are written as child "exclude" elements, and each
 * is keyed by its type attribute.
 */
using System.Configuration;

namespace FendaVia.Em2s.TimeSeries;

[ConfigurationCollection(
    typeof(CachingTimeSeriesRepositoryExcludedElement),
    AddItemName = "exclude",
    CollectionType = ConfigurationElementCollectionType.BasicMap)]
public sealed class CachingTimeSeriesRepositoryExcludedElementCollection : ConfigurationElementCollection<CachingTimeSeriesRepositoryExcludedElement>
{
    private const string ExcludeElementName = "exclude";

    public CachingTimeSeriesRepositoryExcludedElementCollection()
    {
    }

    public new CachingTimeSeriesRepositoryExcludedElement this[int index]
    {
        get
        {
            return (CachingTimeSeriesRepositoryExcludedElement)BaseGet(index);
        }
        set
        {
            // When the slot at this index is already occupied, it is removed first and the new
            // element is inserted at the same position, so the element is replaced rather than
            // shifting the entries after it.
            if (BaseGet(index) != null)
            {
                BaseRemoveAt(index);
            }

            BaseAdd(index, value);
        }
    }

    protected override ConfigurationElement CreateNewElement()
    {
        return new CachingTimeSeriesRepositoryExcludedElement();
    }

    protected override object GetElementKey(ConfigurationElement element)
    {
        // The type string is the key the base collection uses to identify and look up each entry.
        return ((CachingTimeSeriesRepositoryExcludedElement)element).Type;
    }
}
