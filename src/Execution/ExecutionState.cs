/*
 * Serializable lifecycle states of the execution: NothingLoaded, Loading, Loaded, Starting,
 * Running, Stopping and Stopped. Each member is a data-contract enum member, so serialized values
 * use these names under the schema namespace, and renaming a member changes the wire format. Each
 * member also maps to a display-name resource key in ExecutionUIResources.
 */
using System.Runtime.Serialization;

namespace FendaVia.Em2s.Execution;

[DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
[LocalizableDisplayName(typeof(ExecutionUIResources), "ExecutionState")]
public enum ExecutionState
{
    /// <summary>
    /// As the first member, NothingLoaded has the value 0 and is the default for an unset field.
    /// </summary>
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(ExecutionUIResources), "ExecutionStateNothingLoaded")]
    NothingLoaded,
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(ExecutionUIResources), "ExecutionStateLoading")]
    Loading,
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(ExecutionUIResources), "ExecutionStateLoaded")]
    Loaded,
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(ExecutionUIResources), "ExecutionStateStarting")]
    Starting,
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(ExecutionUIResources), "ExecutionStateRunning")]
    Running,
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(ExecutionUIResources), "ExecutionStateStopping")]
    Stopping,
    [EnumMember]
    [LocalizableEnumMemberDisplayName(typeof(ExecutionUIResources), "ExecutionStateStopped")]
    Stopped
}
