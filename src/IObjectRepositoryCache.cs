namespace FendaVia.Em2s
{
    /// <summary>
    /// A cache of configuration objects, given by an <see cref="IConfigurationRepositoryCacheManager"/>.
    /// </summary>
    public interface IObjectRepositoryCache
    {
    }
}
