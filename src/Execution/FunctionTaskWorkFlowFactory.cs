/*
 * Wraps a delegate as a workflow factory, so each call to Create runs the delegate with the given
 * creation context and returns its workflow.
 */
namespace FendaVia.Em2s.Execution;

internal class FunctionTaskWorkFlowFactory : ITaskWorkflowFactory
{
    private readonly Func<ITaskWorkflowCreationContext, ITaskWorkflow> factory;
    
    public FunctionTaskWorkFlowFactory(Func<ITaskWorkflowCreationContext, ITaskWorkflow> factory)
    {
        ValidationHelper.IsNotNull(factory, nameof(factory));
        this.factory = factory;
    }

    public ITaskWorkflow Create(ITaskWorkflowCreationContext context)
    {
        return factory.Invoke(context);
    }
}
