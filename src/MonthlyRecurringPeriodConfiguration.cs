using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s;

/// <summary>
/// Specify when the scheduler will trigger monthly tasks.
/// A monthly task is performed every monthly months in a specified day and time
/// </summary>
[DataContract(Name = "MonthlyRecurringPeriodConfiguration", Namespace = "http://schemas.em2s.example/em2s/1.0.0")]
[LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.MonthlyRecurringPeriodConfiguration))]
public sealed class MonthlyRecurringPeriodConfiguration : RecurringPeriodConfiguration
{
    /// <summary>
    /// Initializes a new instance of the <see cref="MonthlyRecurringPeriodConfiguration"/> class.
    /// </summary>
    public MonthlyRecurringPeriodConfiguration()
    {
        // Defaults describe a run on day 1 of every month at midnight.
        this.Value = MonthlyRecurringPeriodValue.Each1Months;
        this.OffsetDay = RecurringPeriodDayOffset.Day1;
        this.OffsetTime = TimeSpan.Zero;
    }

    /// <summary>
    /// Gets or sets the time within the specified day that the should run.
    /// </summary>
    /// <value>The time within the specified day that the should run.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.OffsetTime))]
    [Range(typeof(TimeSpan), "00:00:00", "1.00:00:00")]
    public TimeSpan OffsetTime { get; set; }

    /// <summary>
    /// Gets or sets the day in month the scheduled task should run.
    /// </summary>
    /// <value>the day in month the scheduled task should run.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.OffsetDay))]
    public RecurringPeriodDayOffset OffsetDay { get; set; }

    /// <summary>
    /// Gets or sets the months after the task should run.
    /// </summary>
    /// <value>The months after the task should run.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.Value))]
    public MonthlyRecurringPeriodValue Value { get; set; }

    /// <summary>
    /// Builds the configured <see cref="RecurringPeriod"/>.
    /// </summary>
    /// <returns>The configured <see cref="RecurringPeriod"/>.</returns>
    public override RecurringPeriod Build()
    {
        // OffsetTime may reach the full day, 1.00:00:00, because the Range upper bound is
        // inclusive.
        return new MonthlyRecurringPeriod(this.Value, this.OffsetDay, this.OffsetTime);
    }
}
