namespace FendaVia.Em2s
{
    /// <summary>
    /// The site on which an application is installed and runs.
    /// </summary>
    public sealed class SiteApplication
    {
        /// <summary>
        /// The local site, already installed.
        /// </summary>
        private static readonly SiteApplication defaultSite = new SiteApplication(false);

        private SiteApplication(bool isNew)
        {
            IsNew = isNew;
        }

        /// <summary>
        /// Gets the local site, on which applications run by default.
        /// </summary>
        public static SiteApplication Default => defaultSite;

        /// <summary>
        /// Gets a value indicating whether the site is not installed yet. An application
        /// configuration can only be created for a site that is not new.
        /// </summary>
        public bool IsNew { get; }
    }
}
