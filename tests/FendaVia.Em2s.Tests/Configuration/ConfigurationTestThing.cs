using System.Collections.ObjectModel;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Tests.Configuration
{
    /// <summary>
    /// An entity of the configuration tests, with a value, a reference and a collection.
    /// </summary>
    public class ConfigurationTestThing : EntityBase
    {
        [ConfigurationPersistable]
        public string Text { get; set; }

        [ConfigurationPersistable]
        public EntityReference<ConfigurationTestThing> Other { get; set; } = new EntityReference<ConfigurationTestThing>();

        [ConfigurationPersistable]
        public Collection<string> Tags { get; set; } = new Collection<string>();
    }
}
