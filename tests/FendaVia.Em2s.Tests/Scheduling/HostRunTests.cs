/*
 * Runs the host's configure and run commands on the example folder against the test database and
 * checks what they print. Output goes to a synchronized writer that is read under the writer's own
 * lock. The run command's input ends only after the task's line has been printed or thirty seconds
 * have passed.
 */
using FendaVia.Em2s.Host;
using FendaVia.Em2s.Tests.Configuration;
using Xunit;

namespace FendaVia.Em2s.Tests.Scheduling
{
    /// <summary>
    /// The host's run command on the example, as the README gives it.
    /// </summary>
    [Collection(ConfigurationVersionsCollection.Name)]
    public class HostRunTests
    {
        [Fact]
        public void RunOnTheExampleSavesTheSamplesAndComputesTheComputedSeries()
        {
            string example = Path.Combine(AppContext.BaseDirectory, "example");
            var text = new StringWriter();
            var output = TextWriter.Synchronized(text);
            string Printed()
            {
                // The synchronized writer locks itself while it writes.
                lock (output)
                {
                    return text.ToString();
                }
            }

            // Deletes any current version so configure creates the example's version from scratch.
            using (var application = ConfigurationTestApplication.Start())
            {
                if (application.VersionManager.GetCurrent() != null)
                {
                    application.VersionManager.DeleteCurrent();
                }
            }

            // If configure fails, the assertion message shows everything printed.
            Assert.True(0 == ConfigureCommand.Run(TestDatabase.Configuration, Path.Combine(example, "configuration.xml"), output), Printed());
            // Waits for the first line reporting the task. The assertions below require that
            // task's Completed line.
            var input = new InputEndingWhen(() => Printed().Contains("Task \"Save samples and compute\""));
            Assert.Equal(0, RunCommand.Run(TestDatabase.Configuration, Path.Combine(example, "samples.csv"), input, output));

            string printed = Printed();
            Assert.Contains("Saved 4 samples to \"Inflow A\".", printed);
            // Times print in UTC with a trailing Z, ten minutes apart.
            Assert.Contains("Computed \"Total inflow\": 2026-01-01 00:00:00Z 15, 2026-01-01 00:10:00Z 18, 2026-01-01 00:20:00Z 19, 2026-01-01 00:30:00Z 22", printed);
            // The days on either side print as missing. Only the day holding the samples has a
            // mean.
            Assert.Contains("Computed \"Daily mean inflow\": 2025-12-31 00:00:00Z missing, 2026-01-01 00:00:00Z 18.5, 2026-01-02 00:00:00Z missing", printed);
            Assert.Contains("Task \"Save samples and compute\" Completed", printed);
            Assert.Contains("State: Stopped", printed);
        }

        /// <summary>
        /// An input that ends once the condition holds (at most thirty seconds later).
        /// </summary>
        private sealed class InputEndingWhen(Func<bool> condition) : TextReader
        {
            public override string ReadLine()
            {
                // Returns null, the end of input, whether the condition held or the thirty seconds
                // ran out. The caller cannot tell which.
                SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(30));
                return null;
            }
        }
    }
}
