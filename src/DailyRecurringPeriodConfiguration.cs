using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s;

/// <summary>
/// Specify when the scheduler will trigger daily tasks.
/// A daily task is performed every dayum in a specified Time
/// </summary>
[DataContract(Name = "DailyRecurringPeriodConfiguration", Namespace = "http://schemas.em2s.example/em2s/1.0.0")]
[LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.DailyRecurringPeriodConfiguration))]
public sealed class DailyRecurringPeriodConfiguration : RecurringPeriodConfiguration
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DailyRecurringPeriodConfiguration"/> class.
    /// </summary>
    public DailyRecurringPeriodConfiguration()
    {

    }

    /// <summary>
    /// Gets or sets the time within the specified day that the should run.
    /// </summary>
    /// <value>The time within the specified day that the should run.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.Offset))]
    [Range(typeof(TimeSpan), "00:00", "0.23:59:59")]
    public TimeSpan Offset { get; set; }

    /// <summary>
    /// Builds the configured <see cref="RecurringPeriod"/>.
    /// </summary>
    /// <returns>The configured <see cref="RecurringPeriod"/>.</returns>
    public override RecurringPeriod Build()
    {
        // The Range attribute holds Offset between midnight and 23:59:59, but Build passes the
        // value through without checking it.
        return new DailyRecurringPeriod(this.Offset);
    }
}
