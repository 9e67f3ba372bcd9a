using System;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.ComputeMethods;

/// <summary>
/// Represents a TimePeriodOffset unit.
/// </summary>
[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.TimePeriodOffset))]
[DataContract(Namespace = "http://schemas.fendavia.example/em2s/1.0.0")]
public class TimePeriodOffset : TimePeriodBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TimePeriodOffset"/> class.
    /// </summary>
    public TimePeriodOffset()
    {
        // By default the offset is added; Negate makes it subtract.
        Negate = false;
    }

    /// <summary>Initializes a new instance of the <see cref="TimePeriodOffset"/> class.</summary>
    /// <param name="value">The value.</param>
    /// <param name="units">The units.</param>
    /// <param name="negate">if set to <c>true</c> the value will be negated.</param>
    public TimePeriodOffset(int value, TimePeriodUnit units, bool negate)
        : base(value, units)
    {
        Negate = negate;
    }

    /// <summary>Gets or sets a value indicating whether [negate].</summary>
    /// <value><c>true</c> if [negate]; otherwise, <c>false</c>.</value>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Negate))]
    public bool Negate { get; set; }

    /// <summary>Gets the time span offset.</summary>
    /// <param name="computeDate">The compute date.</param>
    /// <returns>The instance of time span.</returns>
    public TimeSpan GetTimeSpanOffset(DateTime computeDate)
    {
        // The offset is passed as zero; Negate controls the sign of the result.
        return GetTimeSpanDuration(computeDate, default(TimeSpan), Negate);
    }

    /// <summary>Get the time span duration when unit is Years.</summary>
    /// <returns>The instance of time span.</returns>
    protected override TimeSpan GetTimeSpanDurationWhenTimePeriodUnitIsYears(DateTime computeDate, TimeSpan offset)
    {
        // Days above 28 are clamped to 28 so the recurring day exists in every month, February
        // included.
        var day = (RecurringPeriodDayOffset)computeDate.Day;

        if (computeDate.Day > 28)
        {
            day = (RecurringPeriodDayOffset)28;
        }

        var recurring = new YearlyRecurringPeriod((Month)computeDate.Month, day, TimeSpan.Zero);

        return GetDurationUsingPeriod(computeDate, recurring);
    }

    /// <summary>Get the time span duration when unit is Months.</summary>
    /// <returns>The instance of time span.</returns>
    protected override TimeSpan GetTimeSpanDurationWhenTimePeriodUnitIsMonths(DateTime computeDate, TimeSpan offset)
    {
        var day = (RecurringPeriodDayOffset)computeDate.Day;

        if (computeDate.Day > 28)
        {
            day = (RecurringPeriodDayOffset)28;
        }

        // The anchor day is limited to 28 for the same reason as for years; the real day is put
        // back in the loop.
        var recurring = new MonthlyRecurringPeriod(MonthlyRecurringPeriodValue.Day, day, TimeSpan.Zero);

        return GetDurationUsingPeriod(computeDate, recurring);
    }

    private TimeSpan GetDurationUsingPeriod(DateTime computeDate, RecurringPeriod recurringPeriod)
    {
        // Get value
        var value = recurringPeriod.GetPrevious(computeDate.AddSeconds(1), TimeZoneInfo.Utc);

        // Example: with Value 2, Negate false and compute date 15 March, each step goes forward one
        // monthly boundary.
        var dateToBeComputed = computeDate;

        // Loop to add or substract given time unit
        for (var i = 0; i < Value; i++)
        {
            // Each step moves one second off the current boundary so that the next call returns a
            // different boundary instead of the same one.
            dateToBeComputed = Negate ? recurringPeriod.GetPrevious(dateToBeComputed.AddSeconds(-1), TimeZoneInfo.Utc) : recurringPeriod.GetNext(dateToBeComputed.AddSeconds(1), TimeZoneInfo.Utc);

            // The anchor day was clamped to 28, so the original day is restored in each month that
            // is long enough, for example the 31st in a 31 day month.
            if (dateToBeComputed.Day < computeDate.Day && DateTime.DaysInMonth(dateToBeComputed.Year, dateToBeComputed.Month) >= computeDate.Day)
            {
                dateToBeComputed = new DateTime(dateToBeComputed.Year, dateToBeComputed.Month, computeDate.Day, dateToBeComputed.Hour, dateToBeComputed.Minute, dateToBeComputed.Second, DateTimeKind.Utc);
            }
        }

        // The duration is measured from the current boundary, not from computeDate, so with Negate
        // false it is positive.
        return new TimeSpan(dateToBeComputed.Ticks - value.Ticks);
    }
}
