using System;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Small numeric helpers.
    /// </summary>
    public static class MathHelper
    {
        /// <summary>
        /// Converts an angle from degrees to radians; for example 180 gives π.
        /// </summary>
        /// <param name="degrees">The angle in degrees.</param>
        /// <returns>The angle in radians.</returns>
        public static double Rad(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        /// <summary>
        /// Tells whether a number can be used as a result: it is neither NaN nor an infinity.
        /// </summary>
        /// <param name="value">The number.</param>
        /// <returns><see langword="true"/> when <paramref name="value"/> is finite.</returns>
        public static bool IsValid(double value)
        {
            return double.IsFinite(value);
        }
    }
}
