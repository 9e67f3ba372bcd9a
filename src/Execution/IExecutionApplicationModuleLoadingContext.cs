using FendaVia.Em2s.TimeSeries;
using System;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Context for the loading hook: entities come as a read-only set rather than an entity store,
    /// alongside the time service and the simulation.
    /// </summary>
    public interface IExecutionApplicationModuleLoadingContext : IServiceProvider
    {
        IExecutionApplication Application { get; }
        ReadOnlyEntitySet Entities { get; }
        ITimeService TimeService { get; }
        Simulation Simulation { get; }
    }
}
