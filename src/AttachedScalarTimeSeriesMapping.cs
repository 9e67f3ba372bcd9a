/*
 * Exposes the attached scalar time series as TimeSeries, reading and writing the inherited Entity
 * property with no extra logic.
 */
namespace FendaVia.Em2s;

using System.Runtime.Serialization;
using FendaVia.Em2s.TimeSeries;

[DataContract(Namespace = "http://schemas.vendor.example/platform/1.0.0")]
[LocalizableDisplayName(typeof(EntitiesResources), "AttachedScalarTimeSeries")]
public class AttachedScalarTimeSeriesMapping : AttachedEntityMapping<ScalarTimeSeries>
{
    public ScalarTimeSeries TimeSeries
    {
        get => Entity;
        set => Entity = value;
    }
}
