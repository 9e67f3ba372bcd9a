using FendaVia.Em2s.CentralApplication.Agents;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Bus;
using Microsoft.Extensions.Configuration;

namespace FendaVia.Em2s.Host
{
    /// <summary>
    /// <c>run [SAMPLES.csv]</c>: starts the execution application on the last closed version, as the
    /// platform's central agent does, prints its states, the entities it loaded and the tasks it
    /// runs, and stops it at the end of the input or on Ctrl+C. With a samples file, the
    /// <see cref="SamplesModule"/> saves those samples and computes what depends on them.
    /// </summary>
    internal static class RunCommand
    {
        /// <summary>
        /// Runs the command.
        /// </summary>
        /// <param name="settings">The host's settings, with the connection strings.</param>
        /// <param name="samplesPath">The samples to save, or <c>null</c>.</param>
        /// <param name="input">Its end stops the application.</param>
        /// <param name="output">Where to tell what was done.</param>
        /// <returns>0 once the application is stopped.</returns>
        public static int Run(IConfiguration settings, string samplesPath, TextReader input, TextWriter output)
        {
            var configuration = ExecutionApplicationConfiguration.CreateDefaultConfiguration(SiteApplication.Default);
            configuration.RegisterService(typeof(IConfiguration), settings);
            configuration.AddTimeSeriesManager();
            configuration.AddTimeSeriesForecastDataManager();
            configuration.RegisterService(typeof(IInternalEventHandler<ITaskCompleted>), new TaskRunPrinter(output));
            if (samplesPath != null)
            {
                configuration.RegisterModule("samples", new SamplesModule(samplesPath, output));
            }

            using var application = new ExecutionApplication(configuration);
            application.ExecutionManager.ExecutionStateChanged += (_, e) => output.WriteLine($"State: {e.ExecutionState.State}");

            using var stopping = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                stopping.Set();
            };

            application.Start(new ExecutableApplicationStartInfo(Guid.NewGuid(), application.Site, Progress.None));
            foreach (var entity in application.ExecutionManager.EntityStore.Entities)
            {
                output.WriteLine($"Loaded {entity.GetType().Name} \"{entity.Name}\".");
            }

            _ = Task.Run(() =>
            {
                while (input.ReadLine() != null)
                {
                }

                stopping.Set();
            });
            stopping.Wait();

            application.Stop(new ExecutableApplicationStopInfo(Progress.None));
            return 0;
        }
    }
}
