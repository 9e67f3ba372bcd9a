using System.Runtime.Serialization;

namespace FendaVia.Em2s
{
    /// <summary>
    /// The number of hours between two occurrences of an hour period; each divides a day; the integer value of each member is that number.
    /// </summary>
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    public enum HourRecurringPeriodValue
    {
        /// <summary>
        /// Every hour.
        /// </summary>
        [EnumMember]
        Each1 = 1,

        /// <summary>
        /// Every 2 hours.
        /// </summary>
        [EnumMember]
        Each2 = 2,

        /// <summary>
        /// Every 3 hours.
        /// </summary>
        [EnumMember]
        Each3 = 3,

        /// <summary>
        /// Every 4 hours.
        /// </summary>
        [EnumMember]
        Each4 = 4,

        /// <summary>
        /// Every 6 hours.
        /// </summary>
        [EnumMember]
        Each6 = 6,

        /// <summary>
        /// Every 8 hours.
        /// </summary>
        [EnumMember]
        Each8 = 8,

        /// <summary>
        /// Every 12 hours.
        /// </summary>
        [EnumMember]
        Each12 = 12,
    }
}
