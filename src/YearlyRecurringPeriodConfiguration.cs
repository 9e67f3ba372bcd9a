using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s;

/// <summary>
/// Specify when the scheduler will trigger yearly tasks.
/// A yearly task is performed in a specified month, day and time
/// </summary>
[DataContract(Name = "YearlyRecurringPeriodConfiguration", Namespace = "http://schemas.em2s.example/em2s/1.0.0")]
[LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.YearlyRecurringPeriodConfiguration))]
public sealed class YearlyRecurringPeriodConfiguration : RecurringPeriodConfiguration
{
    /// <summary>
    /// Initializes a new instance of the <see cref="YearlyRecurringPeriodConfiguration"/> class.
    /// </summary>
    public YearlyRecurringPeriodConfiguration()
    {
        // Defaults describe a run on 1 January; OffsetTime stays at zero, which is midnight.
        this.OffsetMonth = Month.January;
        this.OffsetDay = RecurringPeriodDayOffset.Day1;
    }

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
    /// Gets or sets the day in month the scheduled task should run.
    /// </summary>
    /// <value>the day in month the scheduled task should run.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.OffsetDay))]
    public RecurringPeriodDayOffset OffsetDay { get; set; }

    /// <summary>
    /// Gets or sets the month of the year the scheduled task should run.
    /// </summary>
    /// <value>the month of the year the scheduled task should run.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesUIResources), nameof(EntitiesUIResources.OffsetMonth))]
    public Month OffsetMonth { get; set; }

    /// <summary>
    /// Builds the configured <see cref="RecurringPeriod"/>.
    /// </summary>
    /// <returns>The configured <see cref="RecurringPeriod"/>.</returns>
    public override RecurringPeriod Build()
    {
        // Builds with no interval value, so the period runs once per year.
        return new YearlyRecurringPeriod(this.OffsetMonth, this.OffsetDay, this.OffsetTime);
    }
}
