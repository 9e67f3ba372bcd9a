/*
 * Lists the time units, from seconds up to years, that a time period can be expressed in. Each
 * member is serialized by the data contract serializer under the EM2S XML namespace. Each member
 * is also shown to users through a localized display name, looked up in the entities resources by
 * key.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace FendaVia.Em2s.ComputeMethods
{
    /// <summary>
    /// Data contract enums are written by member name, so renaming a member changes the serialized
    /// form. Appending new members at the end keeps the existing integer values, Seconds being 0
    /// and Years 6.
    /// </summary>
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), "TimePeriodUnit")]
    public enum TimePeriodUnit
    {
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Seconds")]
        Seconds,
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Minutes")]
        Minutes,
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Hours")]
        Hours,
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Days")]
        Days,
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Weeks")]
        Weeks,
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Months")]
        Months,
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Years")]
        Years
    }
}
