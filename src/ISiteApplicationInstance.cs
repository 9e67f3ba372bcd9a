using System;
using FendaVia.Em2s.Metadata;

namespace FendaVia.Em2s
{
    /// <summary>
    /// An application running on a site: its site, its version, its model and its services.
    /// </summary>
    public interface ISiteApplicationInstance : IServiceProvider, IMetadataApplication
    {
        /// <summary>
        /// Gets the site on which the application runs.
        /// </summary>
        SiteApplication Site { get; }

        /// <summary>
        /// Gets the version of the application.
        /// </summary>
        Version Version { get; }
    }
}
