using System.Security.Claims;

namespace FendaVia.Em2s
{
    /// <summary>
    /// The user on whose behalf a configuration repository reads and writes. The changes of a
    /// defined user go to that user's draft of the version until the user closes it; an undefined
    /// user works on the shared version.
    /// </summary>
    public sealed class ConfigurationUser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationUser"/> class.
        /// </summary>
        /// <param name="userId">The identifier of the user, or <see langword="null"/> when there is none.</param>
        /// <param name="isDefined">Whether the user is defined, that is works in a draft of its own.</param>
        /// <param name="context">The operation for which the user's versions are loaded.</param>
        /// <param name="principal">The principal the user comes from, or <see langword="null"/>.</param>
        public ConfigurationUser(string userId, bool isDefined, ConfigurationUserContext context, ClaimsPrincipal principal)
        {
            UserId = userId;
            IsDefined = isDefined;
            Context = context;
            Principal = principal;
        }

        /// <summary>
        /// Gets the identifier of the user, or <see langword="null"/> when there is none.
        /// </summary>
        public string UserId { get; }

        /// <summary>
        /// Gets a value indicating whether the user is defined: the writes of a defined user go
        /// to the user tables, and its reads see its draft over the shared version.
        /// </summary>
        public bool IsDefined { get; }

        /// <summary>
        /// Gets the operation for which the user's versions are loaded.
        /// </summary>
        public ConfigurationUserContext Context { get; }

        /// <summary>
        /// Gets the principal the user comes from, or <see langword="null"/>.
        /// </summary>
        public ClaimsPrincipal Principal { get; }

        /// <summary>
        /// Gives the identifier of a user; <see langword="null"/> for no user.
        /// </summary>
        /// <param name="user">The user.</param>
        public static implicit operator string(ConfigurationUser user)
        {
            return user?.UserId;
        }
    }
}
