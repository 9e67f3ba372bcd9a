using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Returns enriched options, using the time series dependency graph.
    /// </summary>
    public interface IComputeOptionsBaseEnricher
    {
        ComputeOptionsBase Enrich(ComputeOptionsBase options, ITimeSeriesDependencyGraph timeSeriesDependencyGraph);
    }
}
