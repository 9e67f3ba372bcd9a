/*
 * Declares a lookup of the user modifications for one user id.
 */
namespace FendaVia.Em2s.Configuration.MultiUser
{
    public interface IUserModificationsProvider
    {
        UserModification GetUserModifications(string userId);
    }
}
