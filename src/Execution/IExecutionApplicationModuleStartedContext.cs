using FendaVia.Em2s.TimeSeries;
using System;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Context for the started hook: the application, entity store, time service and simulation,
    /// plus service lookup.
    /// </summary>
    public interface IExecutionApplicationModuleStartedContext : IServiceProvider
    {
        IExecutionApplication Application { get; }
        IEntityStore EntityStore { get; }
        ITimeService TimeService { get; }
        Simulation Simulation { get; }
    }
}
