namespace FendaVia.Em2s
{
    /// <summary>
    /// Creates the host that opens the web services of an <see cref="IWebServiceFactory"/>.
    /// </summary>
    public interface IWebServiceHostFactory
    {
    }
}
