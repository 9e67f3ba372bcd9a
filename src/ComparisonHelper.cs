using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Compares values of a type that orders its instances.
    /// </summary>
    public static class ComparisonHelper
    {
        /// <summary>
        /// Returns the smaller of two values; the first one when they are equal.
        /// </summary>
        /// <typeparam name="T">The type of the values.</typeparam>
        /// <param name="value1">The first value.</param>
        /// <param name="value2">The second value.</param>
        /// <returns>The smaller of <paramref name="value1"/> and <paramref name="value2"/>.</returns>
        public static T Min<T>(T value1, T value2) where T : IComparable<T>
        {
            return value1.CompareTo(value2) <= 0 ? value1 : value2;
        }
    }
}
