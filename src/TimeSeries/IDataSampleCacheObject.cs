using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents the object for which a data sample cache is initialized.
    /// </summary>
    /// <typeparam name="TValue">Value type.</typeparam>
    [Obsolete("Use the new GapFillerBase<T>.OnInitialize(IGapFillerConfiguration) or ValidatorBase<T>.OnInitialize(IValidatorConfiguration) instead to declare the required data to perform the gap filling or validations operations.")]
    public interface IDataSampleCacheObject<TValue>
    {
        /// <summary>
        /// Gets the time series.
        /// </summary>
        [Obsolete("Use the new GapFillerBase<T>.OnInitialize(IGapFillerConfiguration) or ValidatorBase<T>.OnInitialize(IValidatorConfiguration) instead to declare the required data to perform the gap filling or validations operations.")]
        TimeSeriesBase<TValue> TimeSeries { get; }
    }
}
