/*
 * Stores configuration version records. Add returns the new integer identifier, which Delete later
 * takes. The user-scoped methods close a user's version, read that user's modification stats, or
 * reset that user's modifications.
 */
using FendaVia.Em2s.Configuration.MultiUser;

namespace FendaVia.Em2s.Configuration
{
    public interface IConfigurationVersionRepository
    {
        int Add(ConfigurationVersionInfo version);

        ConfigurationVersionInfo[] Get(ConfigurationVersionCriteria criteria);

        void Update(ConfigurationVersionInfo version);

        void Delete(int id);

        void CloseUserVersion(ConfigurationUser user);

        UserModificationStats GetUserModificationStats(ConfigurationUser user);

        void ResetUserModifications(ConfigurationUser user);
    }
}
