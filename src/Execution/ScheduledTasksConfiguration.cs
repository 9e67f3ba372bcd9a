/*
 * Holds the scheduled task definitions as a read-only collection built from the given list.
 * Construction checks that every item is not null.
 */
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Execution;

public sealed class ScheduledTasksConfiguration
{
    private readonly ReadOnlyCollection<ScheduledTaskDefinition> scheduledTasks;

    public ScheduledTasksConfiguration(IReadOnlyList<ScheduledTaskDefinition> scheduledTasks)
    {
        ValidationHelper.AllItemsAreNotNull(scheduledTasks, nameof(scheduledTasks));
        
        this.scheduledTasks = scheduledTasks.ToReadOnlyCollection();
    }
    
    public ReadOnlyCollection<ScheduledTaskDefinition> ScheduledTasks
    {
        get { return scheduledTasks; }
    }
}
