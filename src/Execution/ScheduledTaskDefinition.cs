namespace FendaVia.Em2s.Execution;

/// <summary>
/// Represents a schedulable task. This type cannot be inherited.
/// </summary>
public sealed class ScheduledTaskDefinition
{
    private readonly LocalizableString name;
    private readonly ITaskWorkflow? workflow;
    private readonly ScheduledTaskOptions options;
    private readonly ITaskWorkflowFactory? workflowFactory;
	
    public ScheduledTaskDefinition(LocalizableString name, ITaskWorkflow workflow, ScheduledTaskOptions options)
        : this(name, options)
    {
        ValidationHelper.IsNotNull(workflow, nameof(workflow));

        this.workflow = workflow;
    }

    public ScheduledTaskDefinition(LocalizableString name, ITaskWorkflowFactory workflowFactory, ScheduledTaskOptions options)
        : this(name, options)
    {
        ValidationHelper.IsNotNull(workflowFactory, nameof(workflowFactory));
        
        this.workflowFactory = workflowFactory;
    }
    
    /// <summary>
    /// Shared validation for both public constructors.
    /// </summary>
    private ScheduledTaskDefinition(LocalizableString name, ScheduledTaskOptions options)
    {
        ValidationHelper.IsNotNull(name, nameof(name));
        ValidationHelper.IsNotNull(options, nameof(options));

        this.name = name;
        this.options = options;
    }
    
    /// <summary>
    /// Gets the task name.
    /// </summary>
    /// <value>The task name.</value>
    public LocalizableString Name
    {
        get { return name; }
    }

    /// <summary>
    /// Gets the task workflow.
    /// </summary>
    /// <value>The task workflow.</value>
    public ITaskWorkflow? Workflow
    {
        get { return workflow; }
    }
    
    /// <summary>
    /// Null when the definition was built from a workflow instance.
    /// </summary>
    public ITaskWorkflowFactory? WorkflowFactory
    {
        get { return workflowFactory; }
    }

    /// <summary>
    /// Gets the options used for the task scheduling and instances management.
    /// </summary>
    /// <value>The task options.</value>
    public ScheduledTaskOptions Options
    {
        get { return options; }
    }
}
