/*
 * Exposes batches of time series change events as an observable stream.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.Execution.Triggers.TimeSeriesChange;
using System;

namespace FendaVia.Em2s.Execution
{
    public interface ITimeSeriesChangeEventService
    {
        IObservable<TimeSeriesChangeEvents> GetObservable();
    }
}
