using FendaVia.Em2s.TimeSeries;
using System;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Context for the starting hook. Besides the application, entity store, time service and
    /// simulation, it lets a module register named tasks with scheduling options, given either a
    /// workflow instance or a workflow factory.
    /// </summary>
    public interface IExecutionApplicationModuleStartingContext : IServiceProvider
    {
        IExecutionApplication Application { get; }
        IEntityStore EntityStore { get; }
        ITimeService TimeService { get; }
        Simulation Simulation { get; }

        void RegisterTask(LocalizableString name, ITaskWorkflow workflow, ScheduledTaskOptions options);
        void RegisterTask(LocalizableString name, ITaskWorkflowFactory workflowFactory, ScheduledTaskOptions options);
    }
}
