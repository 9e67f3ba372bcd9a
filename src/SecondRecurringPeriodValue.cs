using System.Runtime.Serialization;

namespace FendaVia.Em2s
{
    /// <summary>
    /// The number of seconds between two occurrences of a second period; each divides a minute; the integer value of each member is that number.
    /// </summary>
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    public enum SecondRecurringPeriodValue
    {
        /// <summary>
        /// Every second.
        /// </summary>
        [EnumMember]
        Each1 = 1,

        /// <summary>
        /// Every 2 seconds.
        /// </summary>
        [EnumMember]
        Each2 = 2,

        /// <summary>
        /// Every 3 seconds.
        /// </summary>
        [EnumMember]
        Each3 = 3,

        /// <summary>
        /// Every 4 seconds.
        /// </summary>
        [EnumMember]
        Each4 = 4,

        /// <summary>
        /// Every 5 seconds.
        /// </summary>
        [EnumMember]
        Each5 = 5,

        /// <summary>
        /// Every 6 seconds.
        /// </summary>
        [EnumMember]
        Each6 = 6,

        /// <summary>
        /// Every 10 seconds.
        /// </summary>
        [EnumMember]
        Each10 = 10,

        /// <summary>
        /// Every 12 seconds.
        /// </summary>
        [EnumMember]
        Each12 = 12,

        /// <summary>
        /// Every 15 seconds.
        /// </summary>
        [EnumMember]
        Each15 = 15,

        /// <summary>
        /// Every 20 seconds.
        /// </summary>
        [EnumMember]
        Each20 = 20,

        /// <summary>
        /// Every 30 seconds.
        /// </summary>
        [EnumMember]
        Each30 = 30,
    }
}
