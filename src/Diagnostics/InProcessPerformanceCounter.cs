using System.Threading;

namespace FendaVia.Em2s.Diagnostics
{
    /// <summary>
    /// A performance counter kept in the memory of the process; its value is not published to
    /// the operating system.
    /// </summary>
    internal sealed class InProcessPerformanceCounter : IPerformanceCounter
    {
        private long rawValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="InProcessPerformanceCounter"/> class.
        /// </summary>
        /// <param name="description">The description of the counter.</param>
        public InProcessPerformanceCounter(PerformanceCounterDescription description)
        {
            ValidationHelper.IsNotNull(description, nameof(description));

            Description = description;
        }

        /// <summary>
        /// Gets the description of the counter.
        /// </summary>
        public PerformanceCounterDescription Description { get; }

        /// <inheritdoc />
        public void Increment()
        {
            Interlocked.Increment(ref rawValue);
        }

        /// <inheritdoc />
        public void Decrement()
        {
            Interlocked.Decrement(ref rawValue);
        }

        /// <inheritdoc />
        public void DecrementBy(long value)
        {
            Interlocked.Add(ref rawValue, -value);
        }

        /// <inheritdoc />
        public void Dispose()
        {
        }
    }
}
