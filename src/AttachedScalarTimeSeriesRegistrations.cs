/*
 * Maps an entity type to its scalar time series registrations, which the extension service matches
 * by assignability.
 */
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s;

internal class AttachedScalarTimeSeriesRegistrations : Dictionary<Type, List<AttachedScalarTimeSeriesRegistrationConfiguration>>
{
    public AttachedScalarTimeSeriesRegistrations()
    {
        
    }
}
