using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Validity result.
    /// </summary>
    [LocalizableDisplayName(typeof(TimeSeriesUIResources), nameof(TimeSeriesUIResources.ValidityResult))]
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public enum ValidityResult
    {
        /// <summary>
        /// Data sample value is valid.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesUIResources), nameof(TimeSeriesUIResources.ValidityResultValid))]
        Valid,

        /// <summary>
        /// Data sample value is invalid.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesUIResources), nameof(TimeSeriesUIResources.ValidityResultInvalid))]
        Invalid
    }
}
