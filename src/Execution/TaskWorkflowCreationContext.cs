#pragma warning disable SA1602 // Enumeration items should be documented
namespace FendaVia.Em2s.Execution
{
    /// <summary>
    ///     Provides information to create an instance of <see cref="ITaskWorkflow"/>.
    /// </summary>
    public class TaskWorkflowCreationContext : ITaskWorkflowCreationContext
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="TaskWorkflowCreationContext"/> class.
        /// </summary>
        /// <param name="serviceProvider">A service creation for a given task run.</param>
        public TaskWorkflowCreationContext(IServiceProvider serviceProvider)
        {
            this.ServiceProvider = serviceProvider;
        }

        #region ITaskWorkflowCreationContext members
        /// <inheritdoc cref="ITaskWorkflowCreationContext.ServiceProvider" />
        public IServiceProvider ServiceProvider { get; }
        #endregion
    }
}
