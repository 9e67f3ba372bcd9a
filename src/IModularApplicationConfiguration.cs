namespace FendaVia.Em2s
{
    /// <summary>
    /// The configuration of an application made of named modules.
    /// </summary>
    public interface IModularApplicationConfiguration
    {
    }
}
