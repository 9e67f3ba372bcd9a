using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Defines the time to be passed to the periodic compute method function.
    /// </summary>
    [LocalizableDisplayName(typeof(TimeSeriesUIResources), nameof(TimeSeriesUIResources.PeriodicTimeComputeMode))]
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public enum PeriodicTimeComputeMode
    {
        /// <summary>
        /// Time of the current computed period is set to be the end of the current period.
        /// <para>This value defines the default behavior when computing periodic time series.</para>
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesUIResources), nameof(TimeSeriesUIResources.PeriodicTimeComputeModeEndPeriod))]
        EndPeriod,

        /// <summary>
        /// Time to be computed is set to be the start of the current computed period.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesUIResources), nameof(TimeSeriesUIResources.PeriodicTimeComputeModeStartPeriod))]
        StartPeriod,
    }
}
