using System;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s.Metadata;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Defines constants for the aggregation type of a <see cref="TimeSeries"/>.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    [LocalizableDisplayName(typeof(TimeSeriesUIResources), "AggregateType")]
    public enum AggregateType
    {
        /// <summary>
        /// The compute method returns the minimum value of a <see cref="TimeSeries"/>.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesUIResources), "AggregateTypeMinimum")]
        [MetadataTag(AggregationCategory.Generic)]
        Minimum = 0,
        /// <summary>
        /// The compute method returns the maximum value of a <see cref="TimeSeries"/>.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesUIResources), "AggregateTypeMaximum")]
        [MetadataTag(AggregationCategory.Generic)]
        Maximum = 1,
        /// <summary>
        /// The compute method returns the average value of a <see cref="TimeSeries"/>.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesUIResources), "AggregateTypeAverage")]
        [MetadataTag(AggregationCategory.Generic)]
        Average = 2,
        /// <summary>
        /// The compute method returns the sum of the values of a <see cref="TimeSeries"/>.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesUIResources), "AggregateTypeSum")]
        [MetadataTag(AggregationCategory.Generic)]
        Sum = 3,
        /// <summary>
        /// The compute method returns the number of values of a <see cref="TimeSeries"/>.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesUIResources), "AggregateTypeCount")]
        [MetadataTag(AggregationCategory.Generic)]
        Count = 8,
        /// <summary>
        /// The result is the sum of the products of the time series value by the time duration in hours.
        /// Value(t1)*(t1-t0) + Value(t2)*(t2-t1) + ...
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesUIResources), "AggregateTypeRectangleIntegral")]
        [MetadataTag(AggregationCategory.TimeBased)]
        RectangleIntegral = 9,
        /// <summary>
        /// The compute method compute the trapezoidal integral of a <see cref="TimeSeries"/>, it means the sum of the
        /// product of the values of a <see cref="TimeSeries"/> with the duration of the computed time interval
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesUIResources), "AggregateTypeTrapezoidalIntegral")]
        [MetadataTag(AggregationCategory.TimeBased)]
        TrapezoidalIntegral = 4,
        /// <summary>
        /// The compute method use a value that is the standard deviation from a <see cref="TimeSeries"/>.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesUIResources), "StandardDeviation")]
        [MetadataTag(AggregationCategory.Generic)]
        StandardDeviation = 10,
        /// <summary>
        /// The compute method returns the last value of a <see cref="TimeSeries"/>.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesUIResources), "AggregateTypeLast")]
        [MetadataTag(AggregationCategory.TimeBased)]
        Last = 6,
        /// <summary>
        /// The compute method use a value that is the single from a <see cref="TimeSeries"/>.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesUIResources), "AggregateTypeSingle")]
        [Obsolete("This type of aggregation is no longer supported")]
        Single = 5,
        /// <summary>
        /// The compute method use a value that is the linear interpolation from a <see cref="TimeSeries"/>.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesUIResources), "AggregateTypeLinearInterpolation")]
        [Obsolete("This type of aggregation is no longer supported")]
        LinearInterpolation = 7,
        /// <summary>
        /// The compute method use a value that is the median from a <see cref="TimeSeries"/>.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesUIResources), "AggregateTypeMedian")]
        [MetadataTag(AggregationCategory.Generic)]
        Median = 11
    }
}
