using FendaVia.Em2s.TimeSeries;
using System;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Context for a service's loading hook: a read-only entity set rather than a store, plus the
    /// time service and simulation.
    /// </summary>
    public interface IExecutionApplicationServiceLoadingContext : IServiceProvider
    {
        IExecutionApplication Application { get; }
        ReadOnlyEntitySet Entities { get; }
        ITimeService TimeService { get; }
        Simulation Simulation { get; }
    }
}
