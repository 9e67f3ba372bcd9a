using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Registers the services of the time series manager, such as its options.
    /// </summary>
    public interface ITimeSeriesManagerBuilder : IEntityStoreServiceRegistration
    {
    }
}
