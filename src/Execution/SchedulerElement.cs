using System.Configuration;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// Represents the configuration element responsible for adjusting the EM2S scheduler.
/// </summary>
public sealed class SchedulerElement : ConfigurationElement
{
    const string DisableScheduledTasksAttributeName = "disableScheduledTasks";
	const string RunScheduledTasksImmediatelyAfterStartupAttributeName = "runScheduledTasksImmediatelyAfterStartup";

	public SchedulerElement()
    {
    }

    /// <summary>
    /// Adjusts whether scheduled tasks should be disabled.
    /// </summary>
    /// <value><b>True</b> to disable scheduled tasks; otherwise, <b>false</b>. The default is <b>false</b>.</value>
    [ConfigurationProperty(DisableScheduledTasksAttributeName)]
    public bool DisableScheduledTasks
    {
	    // The cast relies on the property default so that a missing attribute still reads as
	    // false.
	    get => (bool)this[DisableScheduledTasksAttributeName];
	    set => this[DisableScheduledTasksAttributeName] = value;
    }
    
    /// <summary>
    /// Indicates whether each scheduled task is run once immediately after the startup notification from the EM2S main engine.
    /// </summary>
    /// <value><b>True</b> to run each scheduled task immediately after startup notification, otherwise, <b>false</b>. The default is <b>false</b>.</value>
    [ConfigurationProperty(RunScheduledTasksImmediatelyAfterStartupAttributeName)]
    public bool RunScheduledTasksImmediatelyAfterStartup
    {
        // Read by each new ScheduledTaskOptions as its startup default.
        get => (bool)this![RunScheduledTasksImmediatelyAfterStartupAttributeName];
        set => this[RunScheduledTasksImmediatelyAfterStartupAttributeName] = value;
    }
}
