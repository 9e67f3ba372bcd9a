/*
 * Obsolete period units, kept serializable by name; the false flag on Obsolete makes any use a
 * warning, not an error. The order runs from days down to seconds, the reverse of TimePeriodUnit.
 * So Days is 0 here but 3 there, and converting between the two enums by number picks the wrong
 * unit.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace FendaVia.Em2s
{
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), "PeriodSpanUnit")]
    [Obsolete("Use the RecurringPeriodConfiguration object model instead", false)]
    public enum PeriodSpanUnit
    {
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Days")]
        Days,
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Hours")]
        Hours,
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Minutes")]
        Minutes,
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "Seconds")]
        Seconds,
    }
}
