using System.Runtime.Serialization;

namespace FendaVia.Em2s
{
    /// <summary>
    /// The number of minutes between two occurrences of a minute period; each divides an hour; the integer value of each member is that number.
    /// </summary>
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    public enum MinuteRecurringPeriodValue
    {
        /// <summary>
        /// Every minute.
        /// </summary>
        [EnumMember]
        Each1 = 1,

        /// <summary>
        /// Every 2 minutes.
        /// </summary>
        [EnumMember]
        Each2 = 2,

        /// <summary>
        /// Every 3 minutes.
        /// </summary>
        [EnumMember]
        Each3 = 3,

        /// <summary>
        /// Every 4 minutes.
        /// </summary>
        [EnumMember]
        Each4 = 4,

        /// <summary>
        /// Every 5 minutes.
        /// </summary>
        [EnumMember]
        Each5 = 5,

        /// <summary>
        /// Every 6 minutes.
        /// </summary>
        [EnumMember]
        Each6 = 6,

        /// <summary>
        /// Every 10 minutes.
        /// </summary>
        [EnumMember]
        Each10 = 10,

        /// <summary>
        /// Every 12 minutes.
        /// </summary>
        [EnumMember]
        Each12 = 12,

        /// <summary>
        /// Every 15 minutes.
        /// </summary>
        [EnumMember]
        Each15 = 15,

        /// <summary>
        /// Every 20 minutes.
        /// </summary>
        [EnumMember]
        Each20 = 20,

        /// <summary>
        /// Every 30 minutes.
        /// </summary>
        [EnumMember]
        Each30 = 30,
    }
}
