using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Tests.Core
{
    /// <summary>
    /// A property attached to pumps by registration.
    /// </summary>
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    public class CoreTestPumpNote : AttachedProperty<CoreTestPump>
    {
        [DataMember]
        [ConfigurationPersistable]
        public string Text { get; set; }
    }
}
