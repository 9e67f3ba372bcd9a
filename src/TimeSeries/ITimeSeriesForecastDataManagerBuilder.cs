using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Registers the services of the time series forecast data manager.
    /// </summary>
    public interface ITimeSeriesForecastDataManagerBuilder : IEntityStoreServiceRegistration
    {
    }
}
