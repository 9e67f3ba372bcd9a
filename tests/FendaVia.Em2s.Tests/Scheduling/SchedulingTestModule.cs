using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Tests.Scheduling
{
    /// <summary>
    /// A module that adds the time-series and forecast managers and, when the simulation starts, does what the
    /// test gives it (registering tasks).
    /// </summary>
    public sealed class SchedulingTestModule(Action<IExecutionApplicationModuleStartingContext> starting = null) : IExecutionApplicationModule
    {
        public void Initialize(EntityApplicationModuleInitializationContext context)
        {
        }

        public void Setup(ExecutionApplicationModuleSetup setup)
        {
            setup.AddTimeSeriesManager();
            setup.AddTimeSeriesForecastDataManager();
        }

        public void Loading(IExecutionApplicationModuleLoadingContext context)
        {
        }

        public void Loaded(IExecutionApplicationModuleLoadedContext context)
        {
        }

        public void Starting(IExecutionApplicationModuleStartingContext context) => starting?.Invoke(context);

        public void Started(IExecutionApplicationModuleStartedContext context)
        {
        }

        public void Closing(IExecutionApplicationModuleClosingContext context)
        {
        }
    }
}
