namespace FendaVia.Em2s
{
    /// <summary>
    /// Asks an <see cref="IConfigurationRepositoryCacheManager"/> for an <see cref="IObjectRepositoryCache"/>.
    /// </summary>
    public sealed class ObjectRepositoryCacheRequest
    {
    }
}
