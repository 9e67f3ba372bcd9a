/*
 * Keeps configuration versions in memory, keyed by Id, in a concurrent dictionary that can be
 * filled one version at a time or replaced as a whole.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.Configuration
{
    internal class ConfigurationVersionCache
    {
        ConcurrentDictionary<int, ConfigurationVersion> versions = new ConcurrentDictionary<int, ConfigurationVersion>();

        public void AddVersion(ConfigurationVersion version)
        {
            // Replaces any entry with the same Id, so unsaved versions, which all have Id 0,
            // overwrite each other.
            this.versions.AddOrUpdate(version.Id, version, (_, _) => version);
        }

        public IEnumerable<ConfigurationVersion> GetAllVersions()
        {
            return this.versions.Values;
        }

        public ConfigurationVersion GetVersion(int id)
        {
            // Returns null when the id is absent.
            return this.versions.GetValueOrDefault(id);
        }

        public void DeleteVersion(int id)
        {
            this.versions.Remove(id, out _);
        }

        public void InitializeCache(IEnumerable<ConfigurationVersion> versionsToCache)
        {
            // Swaps in a new dictionary rather than clearing the old one. ToDictionary throws on
            // duplicate Ids, which leaves the previous cache in place.
            this.versions = new ConcurrentDictionary<int, ConfigurationVersion>(versionsToCache.ToDictionary(v => v.Id));
        }

        public void ClearCache()
        {
            this.versions.Clear();
        }
    }
}
