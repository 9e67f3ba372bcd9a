
/*
 * Operation a configuration user scope is in; Unknown is zero, so an unset value reads as Unknown.
 */
namespace FendaVia.Em2s
{
    public enum ConfigurationUserContext
    {
        Unknown = 0,
        SaveEntities = 1,
        GetEntities = 2,
        ApplyVersion = 3,
        DeleteEntities = 4
    }
}
