/*
 * Exposes the dependency graph publicly as plain time series lists, while an internal extension
 * returns dependency link objects for both directions.
 */
using System.Collections.Generic;

namespace FendaVia.Em2s.TimeSeries
{
    public interface ITimeSeriesDependencyGraph
    {
        IReadOnlyList<TimeSeriesBase> GetSources(TimeSeriesBase target);
        IReadOnlyList<TimeSeriesBase> GetTargets(TimeSeriesBase source);
    }

    // to avoid exposing internal type in ITimeSeriesDependencyGraph.
    internal interface ITimeSeriesDependencyGraphInternal : ITimeSeriesDependencyGraph
    {
        IReadOnlyList<TimeSeriesDependency> GetSuccessors(TimeSeriesBase timeSeries);
        IReadOnlyList<TimeSeriesDependency> GetPredecessors(TimeSeriesBase timeSeries);
    }
}
