using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Provides extension methods for data samples.
    /// </summary>
    public static class DataSampleExtensions
    {
        /// <summary>
        /// The tolerance used when none is given to <see cref="HasValueEqualTo"/>.
        /// </summary>
        public const double DefaultTolerance = 1e-9;

        /// <summary>
        /// Determines whether a data sample is invalid or has no value.
        /// </summary>
        /// <param name="dataSample">The data sample.</param>
        /// <returns><see langword="true"/> if the data sample is invalid or missing; otherwise, <see langword="false"/>.</returns>
        public static bool IsInvalidOrMissing(this DataSample dataSample)
        {
            ValidationHelper.IsNotNull(dataSample, nameof(dataSample));

            return !dataSample.IsValid || dataSample.IsMissing;
        }

        /// <summary>
        /// Determines whether a data sample has a value equal to the given one, within a tolerance.
        /// A missing data sample has no value, so it equals none.
        /// </summary>
        /// <param name="dataSample">The data sample.</param>
        /// <param name="value">The value to compare with.</param>
        /// <param name="tolerance">The largest difference still taken as equal.</param>
        /// <returns><see langword="true"/> if the data sample is not missing and its value differs from <paramref name="value"/> by at most <paramref name="tolerance"/>; otherwise, <see langword="false"/>.</returns>
        public static bool HasValueEqualTo(this DataSample<double> dataSample, double value, double tolerance = DefaultTolerance)
        {
            ValidationHelper.IsNotNull(dataSample, nameof(dataSample));

            return !dataSample.IsMissing && Math.Abs(dataSample.Value - value) <= tolerance;
        }
    }
}
