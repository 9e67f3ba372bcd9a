using Microsoft.AspNetCore.Http;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Gives the user of the current HTTP request, or the default user when there is no
    /// authenticated request user (outside of a web host, for one).
    /// </summary>
    public sealed class DefaultConfigurationUserIdentityProvider : IConfigurationUserIdentityProvider
    {
        private readonly IHttpContextAccessor httpContextAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultConfigurationUserIdentityProvider"/> class.
        /// </summary>
        /// <param name="httpContextAccessor">The accessor of the current HTTP context, or <see langword="null"/> outside of a web host.</param>
        public DefaultConfigurationUserIdentityProvider(IHttpContextAccessor httpContextAccessor)
        {
            this.httpContextAccessor = httpContextAccessor;
        }

        /// <inheritdoc />
        public ConfigurationUser GetUser()
        {
            var principal = httpContextAccessor?.HttpContext?.User;
            var identity = principal?.Identity;

            if (identity == null || !identity.IsAuthenticated || string.IsNullOrWhiteSpace(identity.Name))
            {
                // The default user is named but not defined, so it works on the shared version.
                return new ConfigurationUser(UserIdentityConstants.DefaultUser, false, ConfigurationUserContext.Unknown, null);
            }

            return new ConfigurationUser(identity.Name, true, ConfigurationUserContext.Unknown, principal);
        }
    }
}
