namespace FendaVia.Em2s.Runtime
{
    /// <summary>
    /// The root service provider of the application, as opposed to the providers of its scopes.
    /// Services that outlive a scope, such as the service providers of entities, are resolved
    /// from it.
    /// </summary>
    public interface IRootServiceProvider : System.IServiceProvider
    {
    }
}
