using FendaVia.Em2s.TimeSeries;
using System;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Context for the loaded hook: the application, an entity store in place of a read-only set,
    /// the time service and the simulation.
    /// </summary>
    public interface IExecutionApplicationModuleLoadedContext : IServiceProvider
    {
        IExecutionApplication Application { get; }
        IEntityStore EntityStore { get; }
        ITimeService TimeService { get; }
        Simulation Simulation { get; }
    }
}
