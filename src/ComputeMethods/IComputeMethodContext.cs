/*
 * Context handed to a compute method: the periodic compute context, a service provider, and the
 * start and end of its input data.
 */
using System;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.ComputeMethods
{
    public interface IComputeMethodContext: IPeriodicComputeContext, IServiceProvider
    {
        public DateTime InputDataStartTime { get; }

        public DateTime InputDataEndTime { get; }
    }
}
