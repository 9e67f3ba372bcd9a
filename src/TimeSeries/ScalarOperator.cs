/*
 * Implements the double-valued time series operators as one shared instance. Each method applies
 * plain double arithmetic or a Math call, so results follow IEEE rules rather than throwing:
 * dividing by zero, for example, gives an infinity or NaN.
 */
using System;
using System.Diagnostics.Contracts;
using System.Linq;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Provides scalar arithmetic, trigonometric, hyperbolic, rounding, exponential and logarithmic mathematical functions.
    /// </summary>
    /// <seealso cref="ITimeSeriesOperator&lt;double&gt;" />
    public sealed class ScalarOperator : ITimeSeriesOperator<double>
    {
        private static ITimeSeriesOperator<double> instance;

        /// <summary>
        /// Prevents a default instance of the <see cref="ScalarOperator"/> class from being created.
        /// </summary>
        private ScalarOperator()
        {
        }

        /// <summary>
        /// Gets an instance of this class.
        /// </summary>
        public static ITimeSeriesOperator<double> Instance
        {
            get
            {
                // The instance is created on the first read and reused after that.
                if (instance == null)
                {
                    instance = new ScalarOperator();
                }

                return instance;
            }
        }

        #region ITimeSeriesOperator<double> Members

        /// <inheritdoc />
        public double Add(double first, double second)
        {
            return first + second;
        }

        /// <inheritdoc />
        public double Polynomial(double value, int order, double[] coefficients)
        {
            // Coefficients are in ascending powers, so order n needs n + 1 of them, and the order
            // must be at least 1.
            ContractReboot.Requires<ArgumentException>(order > 0);
            coefficients.IsNotNull(nameof(coefficients));
            ContractReboot.Requires<ArgumentException>(coefficients.Length == order + 1);

            double result = 0;
            for (int i = 0; i < Enumerable.Count(coefficients); i++)
            {
                // For example, order 2 with coefficients {1, 2, 3} and value 2 gives 1 + 2×2 + 3×4
                // = 17.
                result += coefficients[i] * Math.Pow(value, i);
            }

            return result;
        }

        /// <inheritdoc />
        public double ApplyWeight(double value, double weight)
        {
            return value * weight;
        }

        /// <inheritdoc />
        public int Compare(double x, double y)
        {
            if (x == y)
            {
                return 0;
            }

            // When either argument is NaN, both the equality test and the greater-than test are
            // false, so the result is -1 whichever argument comes first.
            if (!(x > y))
            {
                return -1;
            }

            return 1;
        }

        /// <inheritdoc />
        public double Minus(double first, double second)
        {
            return first - second;
        }

        /// <inheritdoc />
        public double Divide(double first, double second)
        {
            return first / second;
        }

        /// <inheritdoc />
        public double Pow(double x, double y)
        {
            return Math.Pow(x, y);
        }

        /// <inheritdoc />
        public double Sqrt(double x)
        {
            return Math.Sqrt(x);
        }

        #endregion
    }
}
