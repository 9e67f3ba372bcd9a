using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s;

/// <summary>
/// Specify when the scheduler will trigger weekly tasks.
/// A weekly task is performed every weeklyweeks in a specified day of week and time
/// </summary>
[DataContract(Name = "WeeklyRecurringPeriodConfiguration", Namespace = "http://schemas.em2s.example/em2s/1.0.0")]
[LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.WeeklyRecurringPeriodConfiguration))]
public sealed class WeeklyRecurringPeriodConfiguration : RecurringPeriodConfiguration
{
    /// <summary>
    /// Initializes a new instance of the <see cref="WeeklyRecurringPeriodConfiguration"/> class.
    /// </summary>
    public WeeklyRecurringPeriodConfiguration()
    {
        // Defaults describe a weekly run on Monday; OffsetTime stays at its default of zero, which
        // is midnight.
        this.Value = WeeklyRecurringPeriodValue.Each1Weeks;
        this.OffsetDayOfWeek = WeeklyDayOffset.Monday;
    }

    /// <summary>
    /// Gets or sets the day of week the scheduled task should run.
    /// </summary>
    /// <value>the day of week the scheduled task should run.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.OffsetDayOfWeek))]
    public WeeklyDayOffset OffsetDayOfWeek { get; set; }

    /// <summary>
    /// Gets or sets the time within the specified day that the scheduled task should run.
    /// </summary>
    /// <value>The time within the specified day that the scheduled task should run.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.OffsetTime))]
    [Range(typeof(TimeSpan), "00:00", "1.00:00:00")]
    public TimeSpan OffsetTime { get; set; }

    /// <summary>
    /// Gets or sets the weeks after the task should run.
    /// </summary>
    /// <value>The weeks after the task should run.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.Value))]
    public WeeklyRecurringPeriodValue Value { get; set; }

    /// <summary>
    /// Builds the configured <see cref="RecurringPeriod"/>.
    /// </summary>
    /// <returns>The configured <see cref="RecurringPeriod"/>.</returns>
    public override RecurringPeriod Build()
    {
        // OffsetTime may equal 1.00:00:00, since the Range upper bound is inclusive.
        return new WeeklyRecurringPeriod(this.Value, OffsetDayOfWeek, this.OffsetTime);
    }
}
