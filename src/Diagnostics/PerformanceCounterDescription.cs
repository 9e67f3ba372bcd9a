using System.Diagnostics;

namespace FendaVia.Em2s.Diagnostics
{
    /// <summary>
    /// Describes a performance counter: its category, name, help text and kind.
    /// </summary>
    public sealed class PerformanceCounterDescription
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PerformanceCounterDescription"/> class.
        /// </summary>
        /// <param name="categoryName">The name of the category of the counter.</param>
        /// <param name="counterName">The name of the counter.</param>
        /// <param name="counterHelp">The help text of the counter.</param>
        /// <param name="counterType">The kind of the counter.</param>
        public PerformanceCounterDescription(string categoryName, string counterName, string counterHelp, PerformanceCounterType counterType)
        {
            CategoryName = categoryName;
            CounterName = counterName;
            CounterHelp = counterHelp;
            CounterType = counterType;
        }

        /// <summary>
        /// Gets the name of the category of the counter.
        /// </summary>
        public string CategoryName { get; }

        /// <summary>
        /// Gets the name of the counter.
        /// </summary>
        public string CounterName { get; }

        /// <summary>
        /// Gets the help text of the counter.
        /// </summary>
        public string CounterHelp { get; }

        /// <summary>
        /// Gets the kind of the counter.
        /// </summary>
        public PerformanceCounterType CounterType { get; }
    }
}
