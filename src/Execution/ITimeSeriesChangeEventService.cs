using FendaVia.Em2s.TimeSeries;
using System;

namespace FendaVia.Em2s.Execution
{
    public interface ITimeSeriesChangeEventService
    {
        /// <summary>
        /// Subscribe to receive batches of time series change events.
        /// </summary>
        IObservable<TimeSeriesChangeEvents> GetObservable();
    }
}
