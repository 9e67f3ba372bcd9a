/*
 * Name given to the default user identity.
 */
namespace FendaVia.Em2s
{
    public static class UserIdentityConstants
    {
        public const string DefaultUser = "DefaultUser";
    }
}
