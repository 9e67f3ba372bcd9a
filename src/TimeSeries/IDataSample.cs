using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// A value at a time.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    public interface IDataSample<out TValue>
    {
        /// <summary>
        /// Gets the time of the data sample, in UTC.
        /// </summary>
        DateTime Time { get; }

        /// <summary>
        /// Gets the value of the data sample.
        /// </summary>
        TValue Value { get; }
    }
}
