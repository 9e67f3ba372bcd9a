using System.Runtime.Serialization;

namespace FendaVia.Em2s
{
    /// <summary>
    /// The number of months between two occurrences of a monthly period; the integer value of each member is that
    /// number, and each divides a year. <see cref="Months1"/> and <see cref="Day"/> are other names of
    /// <see cref="Each1Months"/>.
    /// </summary>
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    public enum MonthlyRecurringPeriodValue
    {
        /// <summary>
        /// Every month.
        /// </summary>
        [EnumMember]
        Each1Months = 1,

        /// <summary>
        /// Every 2 months.
        /// </summary>
        [EnumMember]
        Each2Months = 2,

        /// <summary>
        /// Every 3 months.
        /// </summary>
        [EnumMember]
        Each3Months = 3,

        /// <summary>
        /// Every 4 months.
        /// </summary>
        [EnumMember]
        Each4Months = 4,

        /// <summary>
        /// Every 6 months.
        /// </summary>
        [EnumMember]
        Each6Months = 6,

        /// <summary>
        /// Every 12 months.
        /// </summary>
        [EnumMember]
        Each12Months = 12,

        /// <summary>
        /// Every month (another name of <see cref="Each1Months"/>).
        /// </summary>
        Months1 = Each1Months,

        /// <summary>
        /// Every month, on a given day (another name of <see cref="Each1Months"/>).
        /// </summary>
        Day = Each1Months,
    }
}
