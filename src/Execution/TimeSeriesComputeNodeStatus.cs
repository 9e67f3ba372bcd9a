/*
 * Statuses of a time series compute node: Waiting, Computing, Completed, Faulted, Canceled and
 * Ignored. Each member maps to a display-name resource key in ComputeManagerUIResources, so adding
 * a member also needs a matching resource entry for it to show a localized name.
 */
namespace FendaVia.Em2s.Execution
{
    internal enum TimeSeriesComputeNodeStatus
    {
        [LocalizableEnumMemberDisplayName(typeof(ComputeManagerUIResources), "TimeSeriesComputeNodeStatusWaiting")]
        Waiting,
        [LocalizableEnumMemberDisplayName(typeof(ComputeManagerUIResources), "TimeSeriesComputeNodeStatusComputing")]
        Computing,
        [LocalizableEnumMemberDisplayName(typeof(ComputeManagerUIResources), "TimeSeriesComputeNodeStatusCompleted")]
        Completed,
        [LocalizableEnumMemberDisplayName(typeof(ComputeManagerUIResources), "TimeSeriesComputeNodeStatusFaulted")]
        Faulted,
        [LocalizableEnumMemberDisplayName(typeof(ComputeManagerUIResources), "TimeSeriesComputeNodeStatusCanceled")]
        Canceled,
        [LocalizableEnumMemberDisplayName(typeof(ComputeManagerUIResources), "TimeSeriesComputeNodeStatusIgnored")]
        Ignored
    }
}
