using System.Runtime.Serialization;

namespace FendaVia.Em2s
{
    /// <summary>
    /// The number of weeks between two occurrences of a weekly period; the integer value of each member is that number.
    /// </summary>
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    public enum WeeklyRecurringPeriodValue
    {
        /// <summary>
        /// Every week.
        /// </summary>
        [EnumMember]
        Each1Weeks = 1,

        /// <summary>
        /// Every 2 weeks.
        /// </summary>
        [EnumMember]
        Each2Weeks = 2,

        /// <summary>
        /// Every 3 weeks.
        /// </summary>
        [EnumMember]
        Each3Weeks = 3,

        /// <summary>
        /// Every 4 weeks.
        /// </summary>
        [EnumMember]
        Each4Weeks = 4,
    }
}
