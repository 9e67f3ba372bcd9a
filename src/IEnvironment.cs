namespace FendaVia.Em2s
{
    /// <summary>
    /// The environment an application runs in, registered as a service by the configuration and execution
    /// applications; nothing in this code base asks it for more than its presence.
    /// </summary>
    public interface IEnvironment
    {
    }
}
