namespace FendaVia.Em2s.Configuration
{
    /// <summary>
    /// Adds services to the registration on which the configuration core was added.
    /// </summary>
    public interface IConfigurationApplicationBuilder : IServiceRegistration
    {
    }
}
