using System.Collections.Generic;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Defines additional common arithmetic operation to be implemented for various operations on time series.
    /// </summary>
    /// <typeparam name="TValue">The implementation type.</typeparam>
    public interface ITimeSeriesOperator<TValue> : IComparer<TValue>
    {
        /// <summary>
        /// First value plus second.
        /// </summary>
        TValue Add(TValue first, TValue second);

        /// <summary>
        /// First value minus second.
        /// </summary>
        TValue Minus(TValue first, TValue second);

        /// <summary>
        /// First value power second.
        /// </summary>
        TValue Pow(TValue x, double y);

        /// <summary>
        /// First value divided by second.
        /// </summary>
        TValue Divide(TValue x, double y);

        /// <summary>
        /// Square root.
        /// </summary>
        TValue Sqrt(TValue x);

        /// <summary>
        /// Polynomial evaluation of the value.
        /// </summary>
        TValue Polynomial(TValue value, int order, double[] coefficients);

        /// <summary>
        /// Applies coefficient to the value.
        /// </summary>
        /// <param name="value">Value on which the <paramref name="weight"/> is applied.</param>
        /// <param name="weight">Weight to be applied.</param>
        TValue ApplyWeight(TValue value, double weight);
    }
}
