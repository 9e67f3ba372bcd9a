using System.Runtime.Serialization;

namespace FendaVia.Em2s
{
    /// <summary>
    /// A month of the year; the integer value of each member is the number of the month, from January = 1.
    /// </summary>
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    public enum Month
    {
        /// <summary>
        /// January.
        /// </summary>
        [EnumMember]
        January = 1,

        /// <summary>
        /// February.
        /// </summary>
        [EnumMember]
        February = 2,

        /// <summary>
        /// March.
        /// </summary>
        [EnumMember]
        March = 3,

        /// <summary>
        /// April.
        /// </summary>
        [EnumMember]
        April = 4,

        /// <summary>
        /// May.
        /// </summary>
        [EnumMember]
        May = 5,

        /// <summary>
        /// June.
        /// </summary>
        [EnumMember]
        June = 6,

        /// <summary>
        /// July.
        /// </summary>
        [EnumMember]
        July = 7,

        /// <summary>
        /// August.
        /// </summary>
        [EnumMember]
        August = 8,

        /// <summary>
        /// September.
        /// </summary>
        [EnumMember]
        September = 9,

        /// <summary>
        /// October.
        /// </summary>
        [EnumMember]
        October = 10,

        /// <summary>
        /// November.
        /// </summary>
        [EnumMember]
        November = 11,

        /// <summary>
        /// December.
        /// </summary>
        [EnumMember]
        December = 12,
    }
}
