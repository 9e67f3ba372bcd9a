/*
 * Derives display flags for an entity reference. Entities that are not time series get null. Time
 * series get flags for whether they have a source, a compute method, or neither, plus a
 * localizable name read from an attribute on whichever is set.
 */
using FendaVia.Em2s.TimeSeries;
using System.Reflection;

namespace FendaVia.Em2s.Entities;

public record EntityReferenceAdditionalInformation
{
    public bool IsTimeSeriesConfigured { get; init; }

    public bool IsAcquiredTimeSeries { get; init; }

    public bool IsComputedTimeSeries { get; init; }

    public string? AdditionalInformationLocalizableName { get; init; }

    public static EntityReferenceAdditionalInformation? BuildAdditionalInformation(IEntityBase entity)
    {
        if(entity is not TimeSeriesBase tsBase)
        {
            return null;
        }

        // With neither a source nor a compute method the series counts as unconfigured, so the
        // other flags stay false and the name stays null.
        if (tsBase.Source == null && tsBase.ComputeMethodInternal == null)
        {
            return new EntityReferenceAdditionalInformation { IsTimeSeriesConfigured = false };
        }

        // Both flags can be true at once when a series has a source and a compute method.
        var result = new EntityReferenceAdditionalInformation
        {
            IsTimeSeriesConfigured = true,
            IsAcquiredTimeSeries = tsBase.Source != null,
            IsComputedTimeSeries = tsBase.ComputeMethodInternal != null
        };

        // The source's attribute wins. If the source is null or lacks the attribute, the compute
        // method's attribute is used; otherwise the name stays null.
        result = result with { AdditionalInformationLocalizableName =
            (tsBase.Source?.GetType().GetCustomAttribute<LocalizableDisplayNameAttribute>())?.LocalizableDisplayName ??
            (tsBase.ComputeMethodInternal?.GetType().GetCustomAttribute<LocalizableDisplayNameAttribute>())?.LocalizableDisplayName };
        
        return result;
    }
}
