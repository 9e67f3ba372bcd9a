/*
 * Adds two shortcut overloads for registering a task on a module starting context. One wraps an
 * async workflow in a TaskWorkflowAdapter, and the other wraps a factory delegate in a
 * FunctionTaskWorkFlowFactory. Both then pass the result to the context's own RegisterTask.
 */
using System.Diagnostics.Contracts;

namespace FendaVia.Em2s.Execution;

public static class IExecutionApplicationModuleStartingContextExtensions
{
    public static void RegisterTask(this IExecutionApplicationModuleStartingContext context, LocalizableString name, IAsyncTaskWorkflow workflow, ScheduledTaskOptions options)
    {
        ValidationHelper.IsNotNull(name, nameof(name));
        ValidationHelper.IsNotNull(workflow, nameof(workflow));
        ValidationHelper.IsNotNull(options, nameof(options));
        // Options must carry at least one trigger. This is checked after the null checks so that
        // null options fail there and not on reading Triggers.
        ContractReboot.Requires<ArgumentException>(options.Triggers.Count > 0);
        context.RegisterTask(name, new TaskWorkflowAdapter(workflow), options);
    }
    
    public static void RegisterTask(this IExecutionApplicationModuleStartingContext context, LocalizableString name, Func<ITaskWorkflowCreationContext, ITaskWorkflow> workflowFactory, ScheduledTaskOptions options)
    {
        ValidationHelper.IsNotNull(name, nameof(name));
        ValidationHelper.IsNotNull(workflowFactory, nameof(workflowFactory));
        ValidationHelper.IsNotNull(options, nameof(options));
        ContractReboot.Requires<ArgumentException>(options.Triggers.Count > 0);
        context.RegisterTask(name, new FunctionTaskWorkFlowFactory(workflowFactory), options);
    }
}
