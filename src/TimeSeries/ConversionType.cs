/*
 * Enumerates how values are converted between a time series' reference unit and its display unit,
 * serialized as a data contract and shown with localized display names.
 */
using System;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Type of conversion between the user reference and user display unit
    /// </summary>
    [LocalizableDisplayName(typeof(TimeSeriesUIResources), nameof(TimeSeriesUIResources.ConversionType))]
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public enum ConversionType
    {
        /// <summary>
        /// Value zero, so any unset field of this type holds it; it is obsolete, with
        /// PiecewiseLinear named as its replacement.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesUIResources), nameof(TimeSeriesUIResources.ConversionTypeUnknown))]
        [Obsolete("This type is now obsolete; PiecewiseLinear type is used instead.")]
        Unknown = 0,
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesUIResources), nameof(TimeSeriesUIResources.ConversionTypePiecewiseLinear))]
        PiecewiseLinear = 1,
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesUIResources), nameof(TimeSeriesUIResources.ConversionTypeDiscretization))]
        Discretization = 2
    }
}
