/*
 * Publishes a batch of time series change events asynchronously.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.Execution.Triggers.TimeSeriesChange;
using System.Threading.Tasks;

namespace FendaVia.Em2s.Execution
{
    internal interface ITimeSeriesChangeEventPublisher
    {
        Task PublishAsync(TimeSeriesChangeEvents timeSeriesChangeEvents);
    }
}
