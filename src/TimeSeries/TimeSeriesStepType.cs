using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Time series step type.
    /// </summary>
    [LocalizableDisplayName(typeof(TimeSeriesUIResources), nameof(TimeSeriesUIResources.TimeSeriesStepType))]
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    internal enum TimeSeriesStepType
    {
        /// <summary>
        /// Non-step type.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesUIResources), nameof(TimeSeriesUIResources.TimeSeriesStepTypeNonStep))]
        NonStep = 0,

        /// <summary>
        /// Forward step.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesUIResources), nameof(TimeSeriesUIResources.TimeSeriesStepTypeForwardStep))]
        ForwardStep = 1,

        /// <summary>
        /// Linear segment.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesUIResources), nameof(TimeSeriesUIResources.TimeSeriesStepTypeLinearSegment))]
        LinearSegment = 2,

        /// <summary>
        /// Backward step.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesUIResources), nameof(TimeSeriesUIResources.TimeSeriesStepTypeBackwardStep))]
        BackwardStep = 3,
    }
}
