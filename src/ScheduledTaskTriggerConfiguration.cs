using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s;

/// <summary>
/// Provides configuration settings to create and configure a <see cref="ScheduledTaskTrigger"/> instance.
/// </summary>
[DataContract(Namespace = "http://schemas.em2s.example/em2s/1.0.0")]
[LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.ScheduledTaskTriggerConfiguration))]
public sealed class ScheduledTaskTriggerConfiguration : TaskTriggerConfigurationBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ScheduledTaskTriggerConfiguration"/> class.
    /// </summary>
    public ScheduledTaskTriggerConfiguration()
    {
        // Defaults to a valid hourly period so the Required Period is never null on a new
        // instance.
        this.Period = new HourRecurringPeriodConfiguration() { Value = HourRecurringPeriodValue.Each1 };
    }

    /// <summary>
    /// Gets or sets the period not which the task will run.
    /// </summary>
    /// <value>The period on which the task will run.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.Period))]
    [Required]
    public RecurringPeriodConfiguration Period { get; set; }

    /// <summary>
    /// Creates the configured <see cref="TaskTrigger"/>.
    /// </summary>
    /// <returns>The configured <see cref="TaskTrigger"/>.</returns>
    public override TaskTrigger Create()
    {
        // Throws NullReferenceException if Period was set to null after construction; the Required
        // attribute only reports this during validation.
        return new ScheduledTaskTrigger(this.Period.Build());
    }
}
