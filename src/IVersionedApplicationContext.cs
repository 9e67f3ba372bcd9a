namespace FendaVia.Em2s
{
    /// <summary>
    /// The application context of the version and simulation that the application has loaded;
    /// <see cref="ApplicationContext"/> falls back on it when no scoped context is set.
    /// </summary>
    public interface IVersionedApplicationContext : IApplicationContext
    {
    }
}
