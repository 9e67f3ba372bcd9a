using FendaVia.Em2s.TimeSeries;
using System;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Context for a service's loaded hook: the application, entity store, time service and
    /// simulation.
    /// </summary>
    public interface IExecutionApplicationServiceLoadedContext : IServiceProvider
    {
        IExecutionApplication Application { get; }
        IEntityStore EntityStore { get; }
        ITimeService TimeService { get; }
        Simulation Simulation { get; }
    }
}
