/*
 * Implements every execution-module lifecycle callback for tests. Each callback only appends its
 * own name to Calls, so a test can read which callbacks the application invoked and in what order,
 * ending with Dispose. Initialize also registers the instance as a service under its own type, and
 * Setup adds the time-series manager.
 */
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Tests.Execution
{
    /// <summary>
    /// A module that registers itself as a service and the time-series manager as an entity-store
    /// service, and records each call it receives.
    /// </summary>
    public sealed class ExecutionTestModule : IExecutionApplicationModule, IDisposable
    {
        /// <summary>
        /// Starts empty and gets one entry per callback received. A callback that runs twice
        /// appears twice.
        /// </summary>
        public List<string> Calls { get; } = [];

        public void Initialize(EntityApplicationModuleInitializationContext context)
        {
            Calls.Add(nameof(Initialize));
            context.RegisterService(typeof(ExecutionTestModule), this);
        }

        public void Setup(ExecutionApplicationModuleSetup setup)
        {
            Calls.Add(nameof(Setup));
            setup.AddTimeSeriesManager();
        }

        public void Loading(IExecutionApplicationModuleLoadingContext context) => Calls.Add(nameof(Loading));

        public void Loaded(IExecutionApplicationModuleLoadedContext context) => Calls.Add(nameof(Loaded));

        public void Starting(IExecutionApplicationModuleStartingContext context) => Calls.Add(nameof(Starting));

        public void Started(IExecutionApplicationModuleStartedContext context) => Calls.Add(nameof(Started));

        public void Closing(IExecutionApplicationModuleClosingContext context) => Calls.Add(nameof(Closing));

        public void Dispose() => Calls.Add(nameof(Dispose));
    }
}
