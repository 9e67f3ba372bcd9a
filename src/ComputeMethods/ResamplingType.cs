using System.Runtime.Serialization;
using System.Xml.Serialization;
using FendaVia.Em2s.TimeSeries.ComputeMethods;
using FendaVia.Em2s;

namespace FendaVia.Em2s.ComputeMethods
{
    /// <summary>
    /// Defines the types of interpolation.
    /// </summary>
    [DataContract(Namespace = Em2sConstants.Em2sXmlNamespace)]
    [LocalizableDisplayName(typeof(ComputeMethodResources), "ResamplingType")]
    public enum ResamplingType
    {
        /// <summary>
        /// Linear interpolation (default).
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ComputeMethodResources), "ResamplingType_LinearInterpolation")]
        LinearInterpolation,
        /// <summary>
        /// Strict interpolation, the previous known value is repeated.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ComputeMethodResources), "ResamplingType_PreviousValue")]
        PreviousValue,
        /// <summary>
        /// <b>Reserved for future usage.</b> Strict interpolation, the next known value is repeated.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ComputeMethodResources), "ResamplingType_NextValue")]
        NextValue
    }
}
