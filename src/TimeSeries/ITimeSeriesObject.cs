/*
 * Gives internal time series objects access to their shared configuration.
 */
using System.Collections.Concurrent;

namespace FendaVia.Em2s.TimeSeries
{
    internal interface ITimeSeriesObject
    {
        TimeSeriesObjectConfigurationBase Configuration { get; }
    }
}
