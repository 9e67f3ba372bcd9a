using FendaVia.Em2s.TimeSeries;
using System;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Context for a service's starting hook. Besides the application, entity store, time service
    /// and simulation, it registers named tasks from a workflow instance only, with no factory
    /// overload.
    /// </summary>
    public interface IExecutionApplicationServiceStartingContext : IServiceProvider
    {
        IExecutionApplication Application { get; }
        IEntityStore EntityStore { get; }
        ITimeService TimeService { get; }
        Simulation Simulation { get; }

        void RegisterTask(LocalizableString name, ITaskWorkflow workflow, ScheduledTaskOptions options);
    }
}
