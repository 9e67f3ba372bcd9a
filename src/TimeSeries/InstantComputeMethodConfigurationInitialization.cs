namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Delegate used to initialize coded time series during the application startup using a instant compute method configuration.
    /// </summary>
    /// <param name="configuration">Instant compute method configuration.</param>
    public delegate void InstantComputeMethodConfigurationInitialization(IInstantComputeMethodConfiguration configuration);
}
