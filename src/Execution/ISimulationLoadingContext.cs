using System;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Context while a simulation loads: the application, the simulation and a read-only entity
    /// set.
    /// </summary>
    public interface ISimulationLoadingContext : IServiceProvider
    {
        IExecutionApplication Application { get; }
        Simulation Simulation { get; }
        ReadOnlyEntitySet Entities { get; }
    }
}
