namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents the current compuite context.
    /// </summary>
    public interface IComputeContext
    {
        /// <summary>
        /// Gets the service provider.
        /// </summary>
        IServiceProvider ServiceProvider { get; }
    }
}
