using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Delegate used to setup methods computing the time series trace.
    /// </summary>
    /// <typeparam name="TValue">Value type.</typeparam>
    /// <param name="inputs">Inputs data that can be used to compute the time series trace.</param>
    /// <param name="time">Time of the value to compute.</param>
    /// <param name="context">Current compute context.</param>
    public delegate DataSample<TValue> CodedPeriodicComputeMethod<TValue>(TimeSeriesInputsDataSamples inputs, DateTime time, IPeriodicComputeContext context);
}
