using System;

namespace FendaVia.Em2s.ComputeMethods;

/// <summary>A calendar that follows a recurring period declared in a <see cref="RecurringPeriod"/>.</summary>
/// <seealso cref="IPeriodicCalendar" />
public class RecurrentPeriodCalendar : IPeriodicCalendar
{
    private readonly RecurringPeriod recurringPeriod;
    private ITimeService timeServiceInternal;

    /// <summary>Initializes a new instance of the <see cref="RecurrentPeriodCalendar"/> class.</summary>
    /// <param name="recurringPeriod">The recurring period.</param>
    /// <param name="timeService">The time service.</param>
    public RecurrentPeriodCalendar(RecurringPeriod recurringPeriod, ITimeService timeService)
    {
        // Both arguments are checked here, so later members can use them without a null check.
        ValidationHelper.IsNotNull(recurringPeriod, nameof(recurringPeriod));
        ValidationHelper.IsNotNull(timeService, nameof(timeService));

        timeServiceInternal = timeService;
        this.recurringPeriod = recurringPeriod;
    }

    private ITimeService TimeService => timeServiceInternal;

    /// <summary>Increments the specified time.</summary>
    /// <param name="dateTime">The time value in utc.</param>
    /// <param name="value">The value.</param>
    /// <returns>DateTime value.</returns>
    public DateTime Add(DateTime dateTime, TimeSpan value)
    {
        // The addition is done in local time, so adding a day across a daylight saving change
        // keeps the same wall clock hour.
        var localDateTime = TimeService.ConvertTimeToLocal(dateTime);

        localDateTime = localDateTime.Add(value);

        // The direction picks how a skipped or repeated local hour maps back to UTC; zero counts
        // as forward.
        var isForward = !(value < TimeSpan.Zero);
        var dateTimeUtc = localDateTime.ConvertTimeToUtcWithDaylightSavings(TimeService.TimeZone, isForward);
        return dateTimeUtc;
    }

    /// <summary>Gets the previous date and time that corresponds to the calendar period.</summary>
    /// <param name="dateTime">The date time value.</param>
    /// <returns>DateTime value.</returns>
    public DateTime GetCurrent(DateTime dateTime)
    {
        // We add 1 sec so that a time lying exactly on a period boundary gives that period, since GetPrevious removes a delta in its computation
        return recurringPeriod.GetPrevious(dateTime.AddSeconds(1), TimeService.TimeZone);
    }

    /// <summary>Gets the next date and time that correspond to the calendar period.</summary>
    /// <param name="dateTime">The date time value.</param>
    /// <returns>DateTime value.</returns>
    public DateTime GetNext(DateTime dateTime)
    {
        // No second is added here, unlike GetCurrent, so a time exactly on a boundary goes on to
        // the following boundary.
        return recurringPeriod.GetNext(dateTime, TimeService.TimeZone);
    }
}
