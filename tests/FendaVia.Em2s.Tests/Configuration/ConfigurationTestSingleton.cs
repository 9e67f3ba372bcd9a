using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Tests.Configuration
{
    /// <summary>
    /// A singleton entity of the configuration tests.
    /// </summary>
    [DataContract(Namespace = "http://tests.fendavia.example/em2s")]
    public class ConfigurationTestSingleton : EntityBase
    {
        [DataMember]
        [ConfigurationPersistable]
        public string Text { get; set; }
    }
}
