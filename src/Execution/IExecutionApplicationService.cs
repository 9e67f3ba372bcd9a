/*
 * Application service with only loading, loaded and starting hooks, and no setup, started or
 * closing steps.
 */
namespace FendaVia.Em2s.Execution
{
    public interface IExecutionApplicationService
    {
        void Loading(IExecutionApplicationServiceLoadingContext context);
        void Loaded(IExecutionApplicationServiceLoadedContext context);
        void Starting(IExecutionApplicationServiceStartingContext context);
    }
}
