using System;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.ComputeMethods;

/// <summary>
/// Provides information about a time window calendar, including its calendar type and logic for determining start and
/// end times based on a compute time and time window.
/// </summary>
public class PeriodicTimeWindowCalendar : IPeriodicTimeWindowCalendar
{
    private readonly TimePeriod timeWindow;
    private readonly TimePeriodOffset timeWindowOffset;

    /// <summary>
    /// Initializes a new instance of the PeriodicTimeWindowCalendar class using the specified recurring period, time
    /// window, time window offset, and time service.
    /// </summary>
    /// <param name="period">The recurring period that defines how the calendar repeats over time.</param>
    /// <param name="timeWindow">The time window that specifies the active period within each occurrence of the recurring period.</param>
    /// <param name="timeWindowOffset">The offset to apply to the time window, allowing its start to be shifted relative to the recurring period.</param>
    /// <param name="timeService">The service used to provide access to the current time.</param>
    public PeriodicTimeWindowCalendar(RecurringPeriod period, TimePeriod timeWindow, TimePeriodOffset timeWindowOffset, ITimeService timeService)
    {
        Calendar = new RecurrentPeriodCalendar(period, timeService);
        this.timeWindow = timeWindow;
        this.timeWindowOffset = timeWindowOffset;
    }

    /// <summary>
    /// Gets the calendar associated with this window.
    /// </summary>
    public IPeriodicCalendar Calendar { get; }

    /// <summary>
    /// Returns the start time for input data based on the specified compute time and the configured time window offset.
    /// </summary>
    /// <param name="computeTime">The reference time from which the data window offset is applied.</param>
    /// <returns>A DateTime representing the start time for input data after subtracting the configured offset from the compute
    /// time.</returns>
    public DateTime GetInputDataStartTime(DateTime computeTime)
    {
        // A null offset means the input window starts at the compute time.
        TimeSpan timeWindowOffsetTs = timeWindowOffset?.GetTimeSpanOffset(computeTime) ?? TimeSpan.Zero;
        return computeTime.Add(-timeWindowOffsetTs);
    }

    /// <summary>
    /// Determines the end time of the data window based on the specified compute time, applying any configured time
    /// window and offset.
    /// </summary>
    /// <param name="computeTime">The reference time from which the data window is calculated.</param>
    /// <returns>A DateTime value representing the end time of the data window after applying the configured offset and time
    /// span.</returns>
    public DateTime GetInputDataEndTime(DateTime computeTime)
    {
        TimeSpan timeWindowOffsetTs = timeWindowOffset?.GetTimeSpanOffset(computeTime) ?? TimeSpan.Zero;
        TimeSpan durationPeriodTs = timeWindow?.GetTimeSpanDuration(computeTime, timeWindowOffsetTs, false) ?? TimeSpan.Zero;
        // A zero or null window duration falls back to the next calendar occurrence, shifted back
        // by the same offset.
        if (durationPeriodTs != TimeSpan.Zero)
        {
            // Example: compute 12:00, offset 2 h, duration 1 h gives an end of 11:00.
            return computeTime.Add(-timeWindowOffsetTs).Add(durationPeriodTs);
        }
        else
        {
            return Calendar.GetNext(computeTime).Add(-timeWindowOffsetTs);
        }
    }
}
