using System.Runtime.Serialization;

namespace FendaVia.Em2s
{
    /// <summary>
    /// A day of the month, from the 1st to the 28th, which every month has; the integer value of each member is
    /// the day. <see cref="NumberOfDayOf28"/> is another name of <see cref="Day28"/>.
    /// </summary>
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    public enum RecurringPeriodDayOffset
    {
        /// <summary>
        /// The 1st day of the month.
        /// </summary>
        [EnumMember]
        Day1 = 1,

        /// <summary>
        /// The 2nd day of the month.
        /// </summary>
        [EnumMember]
        Day2 = 2,

        /// <summary>
        /// The 3rd day of the month.
        /// </summary>
        [EnumMember]
        Day3 = 3,

        /// <summary>
        /// The 4th day of the month.
        /// </summary>
        [EnumMember]
        Day4 = 4,

        /// <summary>
        /// The 5th day of the month.
        /// </summary>
        [EnumMember]
        Day5 = 5,

        /// <summary>
        /// The 6th day of the month.
        /// </summary>
        [EnumMember]
        Day6 = 6,

        /// <summary>
        /// The 7th day of the month.
        /// </summary>
        [EnumMember]
        Day7 = 7,

        /// <summary>
        /// The 8th day of the month.
        /// </summary>
        [EnumMember]
        Day8 = 8,

        /// <summary>
        /// The 9th day of the month.
        /// </summary>
        [EnumMember]
        Day9 = 9,

        /// <summary>
        /// The 10th day of the month.
        /// </summary>
        [EnumMember]
        Day10 = 10,

        /// <summary>
        /// The 11th day of the month.
        /// </summary>
        [EnumMember]
        Day11 = 11,

        /// <summary>
        /// The 12th day of the month.
        /// </summary>
        [EnumMember]
        Day12 = 12,

        /// <summary>
        /// The 13th day of the month.
        /// </summary>
        [EnumMember]
        Day13 = 13,

        /// <summary>
        /// The 14th day of the month.
        /// </summary>
        [EnumMember]
        Day14 = 14,

        /// <summary>
        /// The 15th day of the month.
        /// </summary>
        [EnumMember]
        Day15 = 15,

        /// <summary>
        /// The 16th day of the month.
        /// </summary>
        [EnumMember]
        Day16 = 16,

        /// <summary>
        /// The 17th day of the month.
        /// </summary>
        [EnumMember]
        Day17 = 17,

        /// <summary>
        /// The 18th day of the month.
        /// </summary>
        [EnumMember]
        Day18 = 18,

        /// <summary>
        /// The 19th day of the month.
        /// </summary>
        [EnumMember]
        Day19 = 19,

        /// <summary>
        /// The 20th day of the month.
        /// </summary>
        [EnumMember]
        Day20 = 20,

        /// <summary>
        /// The 21st day of the month.
        /// </summary>
        [EnumMember]
        Day21 = 21,

        /// <summary>
        /// The 22nd day of the month.
        /// </summary>
        [EnumMember]
        Day22 = 22,

        /// <summary>
        /// The 23rd day of the month.
        /// </summary>
        [EnumMember]
        Day23 = 23,

        /// <summary>
        /// The 24th day of the month.
        /// </summary>
        [EnumMember]
        Day24 = 24,

        /// <summary>
        /// The 25th day of the month.
        /// </summary>
        [EnumMember]
        Day25 = 25,

        /// <summary>
        /// The 26th day of the month.
        /// </summary>
        [EnumMember]
        Day26 = 26,

        /// <summary>
        /// The 27th day of the month.
        /// </summary>
        [EnumMember]
        Day27 = 27,

        /// <summary>
        /// The 28th day of the month.
        /// </summary>
        [EnumMember]
        Day28 = 28,

        /// <summary>
        /// The 28th day, the last that every month has (another name of <see cref="Day28"/>).
        /// </summary>
        NumberOfDayOf28 = Day28,
    }
}
