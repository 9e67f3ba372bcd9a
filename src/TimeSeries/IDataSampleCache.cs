using System;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Defines a cache of data samples used by gap filling and validation operations.
    /// </summary>
    /// <typeparam name="TValue">Value type.</typeparam>
    [Obsolete("Use the new GapFillerBase<T>.OnInitialize(IGapFillerConfiguration) or ValidatorBase<T>.OnInitialize(IValidatorConfiguration) instead to declare the required data to perform the gap filling or validations operations.")]
    public interface IDataSampleCache<TValue>
    {
        /// <summary>
        /// Gets the cached data samples.
        /// </summary>
        [Obsolete("Use the new GapFillerBase<T>.OnInitialize(IGapFillerConfiguration) or ValidatorBase<T>.OnInitialize(IValidatorConfiguration) instead to declare the required data to perform the gap filling or validations operations.")]
        ReadOnlyCollection<DataSample<TValue>> DataSamples { get; }

        /// <summary>
        /// Adds a data sample to the cache.
        /// </summary>
        /// <param name="dataSample">Data sample to add.</param>
        [Obsolete("Use the new GapFillerBase<T>.OnInitialize(IGapFillerConfiguration) or ValidatorBase<T>.OnInitialize(IValidatorConfiguration) instead to declare the required data to perform the gap filling or validations operations.")]
        void Add(DataSample<TValue> dataSample);

        /// <summary>
        /// Initializes the cache for the specified object.
        /// </summary>
        /// <param name="obj">Object for which the cache is initialized.</param>
        [Obsolete("Use the new GapFillerBase<T>.OnInitialize(IGapFillerConfiguration) or ValidatorBase<T>.OnInitialize(IValidatorConfiguration) instead to declare the required data to perform the gap filling or validations operations.")]
        void Initialize(IDataSampleCacheObject<TValue> obj);
    }
}
