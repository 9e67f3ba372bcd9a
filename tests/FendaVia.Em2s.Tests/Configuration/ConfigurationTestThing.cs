using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Tests.Configuration
{
    /// <summary>
    /// An entity of the configuration tests, with a value, a reference and a collection.
    /// </summary>
    [DataContract(Namespace = "http://tests.fendavia.example/em2s")]
    public class ConfigurationTestThing : EntityBase
    {
        [DataMember]
        [ConfigurationPersistable]
        public string Text { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        public EntityReference<ConfigurationTestThing> Other { get; set; } = new EntityReference<ConfigurationTestThing>();

        [DataMember]
        [ConfigurationPersistable]
        public Collection<string> Tags { get; set; } = new Collection<string>();
    }
}
