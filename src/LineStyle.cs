/*
 * Solid, dash or dot line style. Each member is serialized by name under the EM2S data contract
 * namespace and shown with a localized name taken from the entities resources.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace FendaVia.Em2s
{
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), "LineStyle")]
    public enum LineStyle
    {
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Solid")]
        Solid,
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Dash")]
        Dash,
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Dot")]
        Dot
    }
}
