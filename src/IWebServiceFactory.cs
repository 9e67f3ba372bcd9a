namespace FendaVia.Em2s
{
    /// <summary>
    /// Creates a web service of an application; a host opens it through its
    /// <see cref="IWebServiceHostFactory"/>.
    /// </summary>
    public interface IWebServiceFactory
    {
    }
}
