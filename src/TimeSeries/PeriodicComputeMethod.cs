using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Delegate used to setup periodic methods computing the time series trace.
    /// </summary>
    /// <typeparam name="TValue">Value type.</typeparam>
    /// <param name="dataSamples">Inputs data that can be used to compute the time series trace.</param>
    /// <param name="time">Time of the value to compute.</param>
    [Obsolete("Use the new CodedPeriodicComputeMethod<TValue> delegate instead")]
    public delegate DataSample<TValue> PeriodicComputeMethod<TValue>(TimeSeriesInputsDataSamples dataSamples, DateTime time);
}
