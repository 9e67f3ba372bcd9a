using System.Runtime.Serialization;

namespace FendaVia.Em2s
{
    /// <summary>
    /// A day of the week of a weekly period; the integer values are those of <see cref="System.DayOfWeek"/>.
    /// </summary>
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    public enum WeeklyDayOffset
    {
        /// <summary>
        /// Monday.
        /// </summary>
        [EnumMember]
        Monday = 1,

        /// <summary>
        /// Tuesday.
        /// </summary>
        [EnumMember]
        Tuesday = 2,

        /// <summary>
        /// Wednesday.
        /// </summary>
        [EnumMember]
        Wednesday = 3,

        /// <summary>
        /// Thursday.
        /// </summary>
        [EnumMember]
        Thursday = 4,

        /// <summary>
        /// Friday.
        /// </summary>
        [EnumMember]
        Friday = 5,

        /// <summary>
        /// Saturday.
        /// </summary>
        [EnumMember]
        Saturday = 6,

        /// <summary>
        /// Sunday.
        /// </summary>
        [EnumMember]
        Sunday = 0,
    }
}
