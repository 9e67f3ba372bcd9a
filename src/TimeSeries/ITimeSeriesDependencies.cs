namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Defines a class that is use to register timeseries dependencies.
    /// </summary>
    public interface ITimeSeriesDependencies
    {
        /// <summary>
        /// Register the link between different time series
        /// </summary>
        /// <param name="target">The target time series</param>
        /// <param name="sources">The sources time series where traces are used to compute target time series</param>
        void Register(TimeSeriesBase target, params TimeSeriesBase[] sources);
    }
}
