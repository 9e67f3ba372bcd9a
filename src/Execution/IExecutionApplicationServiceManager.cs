namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Manager mirror of IExecutionApplicationService, taking the same loading, loaded and starting
    /// contexts.
    /// </summary>
    internal interface IExecutionApplicationServiceManager
    {
        void Loading(IExecutionApplicationServiceLoadingContext context);
        void Loaded(IExecutionApplicationServiceLoadedContext context);
        void Starting(IExecutionApplicationServiceStartingContext context);
    }
}
