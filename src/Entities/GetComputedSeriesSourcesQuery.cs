/*
 * An immutable query for TimeSeriesBase entities whose only parameter is the id of one time
 * series.
 */
using System;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Entities;

public class GetComputedSeriesSourcesQuery : IEntitiesQuery<TimeSeriesBase>
{
    public GetComputedSeriesSourcesQuery(Guid timeSeriesId)
    {
        TimeSeriesId = timeSeriesId;
    }

    public Guid TimeSeriesId { get; }
}
