using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Gap filling method configuration.
    /// </summary>
    /// <typeparam name="TValue">Value type.</typeparam>
    [Obsolete("Use the new ValidatorBase<T>.OnInitialize(IValidatorConfiguration) instead to declare the required data to perform the validation operations.")]
    public interface IValidatorConfiguration<TValue>
    {
        /// <summary>
        /// Setups the cache policy to use in order to ensure performance.
        /// </summary>
        /// <param name="cachePolicy">Cache policy.</param>
        [Obsolete("Use the new ValidatorBase<T>.OnInitialize(IValidatorConfiguration) instead to declare the required data to perform the validation operations.")]
        void SetupCachePolicy(IDataSampleCachePolicy<TValue> cachePolicy);
    }


    /// <summary>
    /// Defines the instant validation method configuration.
    /// </summary>
    /// <remarks>Use this type to configure validator methods (configured via <see cref="ValidatorBase{T}.OnInitialize(IValidatorConfiguration)"/>).</remarks>
    public interface IValidatorConfiguration
    {
        /// <summary>
        /// Sets the input window like its duration and the side of the input time series to take into account.
        /// </summary>
        /// <typeparam name="TValue">Value type.</typeparam>
        /// <param name="input">The input source.</param>
        IValidatorInputTimeSeriesWindowConfiguration SetupInputWindow<TValue>(TimeSeriesBase<TValue> input);
    }
}
