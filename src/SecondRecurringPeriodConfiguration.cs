using System.Runtime.Serialization;

using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s;

/// <summary>
/// Specify when the scheduler will trigger secondly tasks.
/// A secondly task is performed every SecondRecurringPeriodValue seconds
/// </summary>
[DataContract(Name = "SecondRecurringPeriodConfiguration", Namespace = "http://schemas.em2s.example/em2s/1.0.0")]
[LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.SecondRecurringPeriodConfiguration))]
public sealed class SecondRecurringPeriodConfiguration : RecurringPeriodConfiguration
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SecondRecurringPeriodConfiguration"/> class.
    /// </summary>
    public SecondRecurringPeriodConfiguration()
    {
        // Defaults to Each1 so a new configuration has a usable interval without further setup.
        this.Value = SecondRecurringPeriodValue.Each1;
    }

    /// <summary>
    /// Gets or sets the secoond after the task should run.
    /// <value>The seconds after the task should run.</value>
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.Value))]
    public SecondRecurringPeriodValue Value { get; set; }

    /// <summary>
    /// Builds the configured <see cref="RecurringPeriod"/>.
    /// </summary>
    /// <returns>The configured <see cref="RecurringPeriod"/>.</returns>
    public override RecurringPeriod Build()
    {
        // A second-based period has no offset; only the interval is passed on.
        return new SecondRecurringPeriod(this.Value);
    }
}
