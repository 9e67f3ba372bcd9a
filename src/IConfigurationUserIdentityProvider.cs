namespace FendaVia.Em2s
{
    /// <summary>
    /// Service facilitating the access to the identity of the connected user.
    /// </summary>
    public interface IConfigurationUserIdentityProvider
    {
        /// <summary>
        /// Returns the ConfigurationUser that repository and version-manager calls take as their
        /// user argument.
        /// </summary>
        ConfigurationUser GetUser();
    }
}
