using FendaVia.Em2s;
using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Defines the instant compute (i.e. non-periodic) method configuration.
    /// </summary>
    /// <remarks>Use this type to configure coded time series (e.g. configured via <see cref="CodedTimeSeriesBase{T}.OnInitialize(IInstantComputeMethodConfiguration)"/>).</remarks>
    public interface IInstantComputeMethodConfiguration
    {
        /// <summary>
        /// Gets the service provider.
        /// </summary>
        IServiceProvider ServiceProvider { get; }

        /// <summary>
        /// Sets the input window like its duration and the side of the input time series to take into account.
        /// </summary>
        /// <typeparam name="TValue">Value type.</typeparam>
        /// <param name="input">The input source.</param>
        IInstantComputeMethodConfigurationInputWindow SetupInputWindow<TValue>(TimeSeriesBase<TValue> input);
    }
}
