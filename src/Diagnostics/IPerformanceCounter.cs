using System;

namespace FendaVia.Em2s.Diagnostics
{
    /// <summary>
    /// A performance counter that code moves up and down.
    /// </summary>
    public interface IPerformanceCounter : IDisposable
    {
        /// <summary>
        /// Adds one to the counter.
        /// </summary>
        void Increment();

        /// <summary>
        /// Subtracts one from the counter.
        /// </summary>
        void Decrement();

        /// <summary>
        /// Subtracts a number from the counter.
        /// </summary>
        /// <param name="value">The number to subtract.</param>
        void DecrementBy(long value);
    }
}
