using System.Runtime.Serialization;

using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.DataAnnotations;

namespace FendaVia.Em2s;

/// <summary>
/// Provides configuration settings to create and configure a <see cref="RecurringPeriod"/> instance.
/// </summary>
[DataContract(Name = "RecurringPeriodConfiguration", Namespace = "http://schemas.em2s.example/em2s/1.0.0")]
[KnownType(typeof(DailyRecurringPeriodConfiguration))]
[KnownType(typeof(HourRecurringPeriodConfiguration))]
[KnownType(typeof(MinuteRecurringPeriodConfiguration))]
[KnownType(typeof(MonthlyRecurringPeriodConfiguration))]
[KnownType(typeof(SecondRecurringPeriodConfiguration))]
[KnownType(typeof(WeeklyRecurringPeriodConfiguration))]
[KnownType(typeof(YearlyRecurringPeriodConfiguration))]
public abstract class RecurringPeriodConfiguration
{
    /// <summary>
    /// Builds the configured <see cref="RecurringPeriod"/>.
    /// </summary>
    /// <returns>The configured <see cref="RecurringPeriod"/>.</returns>
    public abstract RecurringPeriod Build();
}
