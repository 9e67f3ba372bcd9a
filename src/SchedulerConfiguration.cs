using System.Collections.ObjectModel;
using System.Runtime.Serialization;

using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.DataAnnotations;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s;

/// <summary>
/// Provides configuration settings to create and configure a <see cref="ScheduledTaskOptions"/> instance.
/// </summary>
[DataContract(Namespace = "http://schemas.em2s.example/em2s/1.0.0")]
[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Scheduler))]
public sealed class SchedulerConfiguration
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SchedulerConfiguration"/> class.
    /// </summary>
    public SchedulerConfiguration()
    {
        // Triggers has a private setter, so this collection is the one callers always fill.
        this.Triggers = new Collection<TaskTriggerConfigurationBase>();
        this.Enable = true;
    }

    /// <summary>
    /// Gets or sets whether trigger are enabled or not.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Enable))]
    public bool Enable { get; set; }

    /// <summary>
    /// Gets the triggers that launching a task execution.
    /// </summary>
    /// <value>The task triggers.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.SchedulerConfigurationTriggers))]
    [NotEmpty]
    public Collection<TaskTriggerConfigurationBase> Triggers { get; private set; }

    /// <summary>
    /// Builds the <see cref="ScheduledTaskOptions"/>.
    /// </summary>
    /// <returns>An <see cref="ScheduledTaskOptions"/> instance.</returns>
    public ScheduledTaskOptions BuildOptions()
    {
        // A disabled scheduler and an empty trigger list both give null, so callers must treat
        // null as "nothing scheduled".
        if (!this.Enable)
        {
            return null;
        }

        if (this.Triggers.Count == 0)
        {
            return null;
        }

        var options = new ScheduledTaskOptions();

        foreach (var trigger in this.Triggers)
        {
            // Each trigger is created in list order; an exception from any Create aborts the whole
            // build.
            options.Triggers.Add(trigger.Create());
        }

        return options;
    }
}
