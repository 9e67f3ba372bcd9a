using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// A property that keeps its values with the times they were set.
    /// </summary>
    public interface ITimeStampedProperty
    {
        /// <summary>
        /// Gets the value in force at a given time.
        /// </summary>
        /// <param name="time">The time, in UTC.</param>
        /// <returns>The value, or <c>null</c> when none was set before that time.</returns>
        ITimeStampedValue GetValue(DateTime time);
    }
}
