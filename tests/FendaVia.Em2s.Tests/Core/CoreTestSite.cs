using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Tests.Core
{
    /// <summary>
    /// An entity that owns pumps through a collection of references, and a list of tags.
    /// </summary>
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    public class CoreTestSite : EntityBase
    {
        [DataMember]
        [ConfigurationPersistable]
        public EntityCollection<CoreTestPump> Pumps { get; set; } = new EntityCollection<CoreTestPump>();

        [DataMember]
        [ConfigurationPersistable]
        public List<string> Tags { get; set; } = new List<string>();
    }
}
