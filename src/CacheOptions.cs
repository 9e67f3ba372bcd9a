namespace FendaVia.Em2s
{
    /// <summary>
    /// The options of the configuration repository cache, read through
    /// <c>IOptions&lt;CacheOptions&gt;</c>.
    /// </summary>
    public class CacheOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether the configuration repositories are cached.
        /// </summary>
        public bool EnableCache { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the cache is shared between the users. With a
        /// shared cache, entities handed out are copies, and auto-configurators are not run.
        /// </summary>
        public bool Shared { get; set; }
    }
}
