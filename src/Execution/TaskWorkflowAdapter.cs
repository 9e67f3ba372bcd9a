namespace FendaVia.Em2s.Execution
{
    using System;

    /// <summary>
    ///     Represents an adapter that allows to suports asynchrnous task workflow execution in a synchronous way.
    /// </summary>
    internal class TaskWorkflowAdapter : ITaskWorkflow
    {
        private readonly IAsyncTaskWorkflow asyncTask;

        /// <summary>
        ///     Initializes a new instance of the <see cref="TaskWorkflowAdapter"/> class.
        /// </summary>
        /// <param name="asyncTask">The asynchronous workflow.</param>
        /// <exception cref="ArgumentNullException"><paramref name="asyncTask"/> is <see langword="null"/>.</exception>
        public TaskWorkflowAdapter(IAsyncTaskWorkflow asyncTask)
        {
            ValidationHelper.IsNotNull(asyncTask, nameof(asyncTask));

            this.asyncTask = asyncTask;
        }

        #region ITaskWorkflow members
        /// <inheritdoc cref="ITaskWorkflow.Execute(ITaskExecutionContext)" />
        public void Execute(ITaskExecutionContext context)
        {
            ValidationHelper.IsNotNull(context, nameof(context));
            this.asyncTask.ExecuteAsync(context)
                          .GetAwaiter()
                          .GetResult();
        }
        #endregion
    }
}
