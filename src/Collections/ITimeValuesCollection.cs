using System;
using System.Collections.Generic;

namespace FendaVia.Em2s.Collections
{
    /// <summary>
    /// A collection of values ordered by time, which may hold several values at the same time.
    /// Enumerating it gives the values in ascending time order.
    /// </summary>
    /// <typeparam name="T">The type of the values.</typeparam>
    public interface ITimeValuesCollection<T> : IEnumerable<T>
    {
        /// <summary>
        /// Gets the earliest time, or <see langword="null"/> when the collection is empty.
        /// </summary>
        DateTime? FirstTime { get; }

        /// <summary>
        /// Gets the latest time, or <see langword="null"/> when the collection is empty.
        /// </summary>
        DateTime? LastTime { get; }

        /// <summary>
        /// Gets the number of values.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets the values at a time.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>The values at <paramref name="time"/>, in the order they were added.</returns>
        IEnumerable<T> GetValues(DateTime time);

        /// <summary>
        /// Gets the values at or after a time, in ascending time order.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>The values from <paramref name="time"/> on.</returns>
        IEnumerable<T> GetValuesAfter(DateTime time);

        /// <summary>
        /// Gets the values at or before a time, in descending time order.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>The values up to <paramref name="time"/>, newest first.</returns>
        IEnumerable<T> GetValuesBefore(DateTime time);
    }
}
