namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Manager-level mirror of the module lifecycle. Initialize and Setup take the execution
    /// application configuration, and the five stage methods take the same context types that
    /// IExecutionApplicationModule hooks receive.
    /// </summary>
    internal interface IExecutionApplicationModuleManager
    {
        void Initialize(ExecutionApplicationConfiguration configuration);
        void Setup(ExecutionApplicationConfiguration configuration);

        void Loading(IExecutionApplicationModuleLoadingContext context);
        void Loaded(IExecutionApplicationModuleLoadedContext context);
        void Starting(IExecutionApplicationModuleStartingContext context);
        void Started(IExecutionApplicationModuleStartedContext context);
        void Closing(IExecutionApplicationModuleClosingContext context);
    }
}
