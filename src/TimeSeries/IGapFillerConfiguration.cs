using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Gap filling method configuration.
    /// </summary>
    /// <typeparam name="TValue">Value type.</typeparam>
    [Obsolete("Use the new GapFillerBase<T>.OnInitialize(IGapFillerConfiguration) instead to declare the required data to perform the gap filling operations.")]
    public interface IGapFillerConfiguration<TValue>
    {
        /// <summary>
        /// Setups the cache policy to use in order to ensure performance.
        /// </summary>
        /// <param name="cachePolicy">Cache policy.</param>
        [Obsolete("Use the new GapFillerBase<T>.OnInitialize(IGapFillerConfiguration) instead to declare the required data to perform the gap filling operations.")]
        void SetupCachePolicy(IDataSampleCachePolicy<TValue> cachePolicy);
    }

    /// <summary>
    /// Defines the instant gap filling method configuration.
    /// </summary>
    /// <remarks>Use this type to configure gap filling methods (configured via <see cref="GapFillerBase{T}.OnInitialize(IGapFillerConfiguration)"/>).</remarks>
    public interface IGapFillerConfiguration
    {
        /// <summary>
        /// Sets the input window like its duration and the side of the input time series to take into account.
        /// </summary>
        /// <typeparam name="TValue">Value type.</typeparam>
        /// <param name="input">The input source.</param>
        IGapFillerInputTimeSeriesWindowConfiguration SetupInputWindow<TValue>(TimeSeriesBase<TValue> input);
    }
}
