/*
 * Delegate computing one typed sample at a time from input samples and context.
 */
using System;

namespace FendaVia.Em2s.TimeSeries
{
    public delegate DataSample<TValue> CodedInstantComputeMethod<TValue>(TimeSeriesInputsDataSamples inputs, DateTime time,
        IInstantComputeContext context);
}
