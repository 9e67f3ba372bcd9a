/*
 * An immutable query for TimeSeriesBase entities, parameterised solely by one time series id.
 */
using System;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Entities;

public class GetComputedSeriesTargetsQuery : IEntitiesQuery<TimeSeriesBase>
{
    public GetComputedSeriesTargetsQuery(Guid timeSeriesId)
    {
        TimeSeriesId = timeSeriesId;
    }

    public Guid TimeSeriesId { get; }
}
