using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// The quality of a data sample.
    /// </summary>
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    public enum DataSampleQuality
    {
        /// <summary>
        /// The quality is not known; the quality of a new data sample.
        /// </summary>
        [EnumMember]
        Unknown = 0,

        /// <summary>
        /// Good, the value was obtained automatically.
        /// </summary>
        [EnumMember]
        GoodAUtomatical = 1,

        /// <summary>
        /// Good, the value was entered or confirmed by hand.
        /// </summary>
        [EnumMember]
        GoodManual = 2,

        /// <summary>
        /// Good, but the value is known to be invalid.
        /// </summary>
        [EnumMember]
        GoodInvalid = 3,

        /// <summary>
        /// The value is doubtful, for example because it was reconstructed.
        /// </summary>
        [EnumMember]
        Doubtful = 4,
    }
}
