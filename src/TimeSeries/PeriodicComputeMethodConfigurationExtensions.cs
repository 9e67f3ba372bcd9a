/*
 * Lets a periodic compute method configuration set up the same input window on several input
 * series at once. SetupInputWindow asks the configuration for one window per input and wraps them
 * in a private aggregate. Each fluent call on the aggregate is forwarded to every wrapped window
 * in turn, and the aggregate itself is returned for chaining.
 */
namespace FendaVia.Em2s.TimeSeries
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Defines extensions to the <see cref="IPeriodicComputeMethodConfiguration"/> class.
    /// </summary>
    public static class PeriodicComputeMethodConfigurationExtensions
    {
        public static IPeriodicComputeMethodConfigurationInputWindow SetupInputWindow<TValue>(this IPeriodicComputeMethodConfiguration configuration, IEnumerable<TimeSeriesBase<TValue>> inputs)
        {
            ValidationHelper.IsNotNull(configuration, "configuration");
            ValidationHelper.AllItemsAreNotNull(inputs, "inputs");

            // ToArray runs every per-input setup before returning. An empty input sequence yields
            // an aggregate whose calls do nothing.
            return new AggregatePeriodicComputeMethodConfigurationInputWindow(inputs.Select(input => configuration.SetupInputWindow(input)).ToArray());
        }

        /// <summary>
        /// Defines an aggregate of periodic compute method configuration input windows.
        /// </summary>
        private sealed class AggregatePeriodicComputeMethodConfigurationInputWindow : IPeriodicComputeMethodConfigurationInputWindow
        {
            private readonly IReadOnlyCollection<IPeriodicComputeMethodConfigurationInputWindow> inputsConfiguration;

            /// <summary>
            /// The collection is kept as given, without copying.
            /// </summary>
            public AggregatePeriodicComputeMethodConfigurationInputWindow(IReadOnlyCollection<IPeriodicComputeMethodConfigurationInputWindow> inputsConfiguration)
            {
                ValidationHelper.AllItemsAreNotNull(inputsConfiguration, "inputsConfiguration");
                this.inputsConfiguration = inputsConfiguration;
            }

            public IPeriodicComputeMethodConfigurationInputWindow IncludeBeginningDataSample()
            {
                foreach (var inputConfiguration in this.inputsConfiguration)
                {
                    inputConfiguration.IncludeBeginningDataSample();
                }

                return this;
            }

            public IPeriodicComputeMethodConfigurationInputWindow IncludeEndingDataSample()
            {
                foreach (var inputConfiguration in this.inputsConfiguration)
                {
                    inputConfiguration.IncludeEndingDataSample();
                }

                return this;
            }

            /// <summary>
            /// The duration is checked once here and again by each wrapped window. If a window
            /// throws midway, the windows before it keep the change.
            /// </summary>
            public IPeriodicComputeMethodConfigurationInputWindow TakeBefore(TimeSpan duration)
            {
                ValidationHelper.IsGreaterOrEqualThan(duration, TimeSpan.Zero);
                ValidationHelper.HasNoMillisecond(duration, "duration");

                foreach (var inputConfiguration in this.inputsConfiguration)
                {
                    inputConfiguration.TakeBefore(duration);
                }

                return this;
            }

            public IPeriodicComputeMethodConfigurationInputWindow TakeAfter(TimeSpan duration)
            {
                ValidationHelper.IsGreaterOrEqualThan(duration, TimeSpan.Zero);
                ValidationHelper.HasNoMillisecond(duration, "duration");

                foreach (var inputConfiguration in this.inputsConfiguration)
                {
                    inputConfiguration.TakeAfter(duration);
                }

                return this;
            }
        }
    }
}
