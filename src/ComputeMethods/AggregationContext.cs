/*
 * Pairs a compute method context with an optional maximum gap, which defaults to null; both are
 * set once at construction and then only read.
 */
using FendaVia.Em2s.TimeSeries;
using System;

namespace FendaVia.Em2s.ComputeMethods;

public class AggregationContext
{
    public AggregationContext(IComputeMethodContext computeContext, TimeSpan? maxGap = null)
    {
        ComputeContext = computeContext;
        MaxGap = maxGap;
    }

    public IComputeMethodContext ComputeContext { get; }

    public TimeSpan? MaxGap { get; }
}
