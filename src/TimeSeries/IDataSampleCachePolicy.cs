using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Defines the cache policy to be used by the gap filling method.
    /// </summary>
    /// <typeparam name="TValue">Value type.</typeparam>
    [Obsolete("Use the new GapFillerBase<T>.OnInitialize(IGapFillerConfiguration) or ValidatorBase<T>.OnInitialize(IValidatorConfiguration) instead to declare the required data to perform the gap filling or validations operations.")]
    public interface IDataSampleCachePolicy<TValue>
    {
        /// <summary>
        /// Creates the <see cref="IDataSampleCache{TValue}"/> to use for gap filling operations.
        /// </summary>
        /// <returns>Created instance.</returns>
        [Obsolete("Use the new GapFillerBase<T>.OnInitialize(IGapFillerConfiguration) or ValidatorBase<T>.OnInitialize(IValidatorConfiguration) instead to declare the required data to perform the gap filling or validations operations.")]
        IDataSampleCache<TValue> CreateCache();
    }
}
