/*
 * Application module with a Setup step and stage hooks for loading, loaded, starting, started and
 * closing. Each hook takes its own context type, and of these only the starting context can
 * register tasks.
 */
namespace FendaVia.Em2s.Execution
{
    public interface IExecutionApplicationModule : IApplicationModule
    {
        void Setup(ExecutionApplicationModuleSetup setup);

        void Loading(IExecutionApplicationModuleLoadingContext context);
        void Loaded(IExecutionApplicationModuleLoadedContext context);
        void Starting(IExecutionApplicationModuleStartingContext context);
        void Started(IExecutionApplicationModuleStartedContext context);
        void Closing(IExecutionApplicationModuleClosingContext context);
    }
}
