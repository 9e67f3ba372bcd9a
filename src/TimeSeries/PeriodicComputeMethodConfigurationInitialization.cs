namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Delegate used to initialize coded time series during the application startup using a periodic compute method configuration.
    /// </summary>
    /// <param name="configuration">Periodic compute method configuration.</param>
    public delegate void PeriodicComputeMethodConfigurationInitialization(IPeriodicComputeMethodConfiguration configuration);
}
