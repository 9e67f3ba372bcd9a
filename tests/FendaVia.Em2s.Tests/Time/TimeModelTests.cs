/*
 * Checks the recurring periods, the periodic calendars and the system time zone against Paris
 * wall-clock time, mostly around the 2024 daylight-saving changes. Expected instants are written
 * in UTC with the local helper. Most checks convert a Paris wall-clock time to UTC as the worked
 * example: for instance, 02:30 CEST is 00:30 UTC and 02:30 CET is 01:30 UTC.
 */
using System.ComponentModel.DataAnnotations;
using FendaVia.Em2s.ComputeMethods;
using FendaVia.Em2s.TimeSeries;
using Xunit;

namespace FendaVia.Em2s.Tests.Time
{
    public class TimeModelTests
    {
        private static readonly TimeZoneInfo Paris = TimeZoneInfo.FindSystemTimeZoneById("Europe/Paris");

        /// <summary>
        /// Expected values are built with DateTimeKind.Utc so they compare equal to the UTC
        /// instants the periods and calendars return.
        /// </summary>
        private static DateTime Utc(int year, int month, int day, int hour, int minute = 0) =>
            new DateTime(year, month, day, hour, minute, 0, DateTimeKind.Utc);

        [Fact]
        public void ConfigurationsValidateAndBuildPeriodsThatFollowTheClockAcrossDaylightSavingChanges()
        {
            var daily = new DailyRecurringPeriodConfiguration { Offset = new TimeSpan(2, 30, 0) };
            // An offset of 25 hours goes past a day, and the validation below is expected to
            // refuse it.
            var tooLate = new DailyRecurringPeriodConfiguration { Offset = TimeSpan.FromHours(25) };
            // Passing true validates all properties, not only the required ones.
            Assert.True(Validator.TryValidateObject(daily, new ValidationContext(daily), null, true));
            Assert.False(Validator.TryValidateObject(tooLate, new ValidationContext(tooLate), null, true));

            // On 31 March 2024 Paris skips from 02:00 to 03:00: that day's 02:30 run comes at 03:30 (01:30 UTC).
            RecurringPeriod period = daily.Build();
            Assert.Equal(Utc(2024, 3, 31, 1, 30), period.GetNext(Utc(2024, 3, 30, 1, 30), Paris));
            // The next run is at 02:30 CEST on 1 April, which is 00:30 UTC, only 23 hours after
            // the previous run because the day is short.
            Assert.Equal(Utc(2024, 4, 1, 0, 30), period.GetNext(Utc(2024, 3, 31, 1, 30), Paris));
            // Going back from 31 March lands on 02:30 CET the day before, which is 01:30 UTC.
            Assert.Equal(Utc(2024, 3, 30, 1, 30), period.GetPrevious(Utc(2024, 3, 31, 1, 30), Paris));

            // On 27 October 2024 Paris goes through 02:30 twice (00:30 and 01:30 UTC): an hourly period runs at both.
            RecurringPeriod hourly = new HourRecurringPeriodConfiguration { Offset = TimeSpan.FromMinutes(30) }.Build();
            // From the first 02:30, the next hourly run is the second 02:30 one hour later, not
            // 03:30.
            Assert.Equal(Utc(2024, 10, 27, 1, 30), hourly.GetNext(Utc(2024, 10, 27, 0, 30), Paris));
            Assert.Equal(Utc(2024, 10, 27, 0, 30), hourly.GetPrevious(Utc(2024, 10, 27, 1, 30), Paris));

            // The remaining configurations, built with their defaults, are each checked around
            // 01:00 UTC on 31 March, the instant the clocks go forward.
            foreach (RecurringPeriodConfiguration configuration in new RecurringPeriodConfiguration[]
                     {
                         new SecondRecurringPeriodConfiguration(), new MinuteRecurringPeriodConfiguration(), new WeeklyRecurringPeriodConfiguration(),
                         new MonthlyRecurringPeriodConfiguration(), new YearlyRecurringPeriodConfiguration(),
                     })
            {
                RecurringPeriod built = configuration.Build();
                DateTime next = built.GetNext(Utc(2024, 3, 31, 1, 0), Paris);
                DateTime previous = built.GetPrevious(next, Paris);
                // The next run must fall after that instant and the previous one at or before it.
                // The configuration's type name is given as the message so a failure shows which
                // configuration broke.
                Assert.True(previous <= Utc(2024, 3, 31, 1, 0) && next > Utc(2024, 3, 31, 1, 0), configuration.GetType().Name);
                // Stepping forward from the previous run must come back to the same next run.
                Assert.Equal(next, built.GetNext(previous, Paris));
            }
        }

        [Fact]
        public void CalendarsStepThroughPeriodsWithAnOffsetMonthsAndYearsIncluded()
        {
            var parisTime = new TimeService(Paris);

            // Days from 06:00 Paris time, across the night the clocks go forward.
            IStandardPeriodicCalendar days = new LocalStandardTimePeriodicCalendar(TimeSpan.FromDays(1), TimeSpan.FromHours(6), parisTime);
            // At 13:00 CET on 30 March, the running day began at 06:00 CET, which is 05:00 UTC.
            Assert.Equal(Utc(2024, 3, 30, 5), days.GetCurrent(Utc(2024, 3, 30, 12)));
            // The next day starts at 06:00 CEST on 31 March, which is 04:00 UTC, an hour earlier
            // in UTC than the day before.
            Assert.Equal(Utc(2024, 3, 31, 4), days.GetNext(Utc(2024, 3, 30, 12)));
            // With a zero offset, the current day starts at local midnight on 30 March, which is
            // 23:00 UTC on 29 March.
            Assert.Equal(Utc(2024, 3, 29, 23), days.SetupOffset(TimeSpan.Zero).GetCurrent(Utc(2024, 3, 30, 12)));

            // In UTC, the period that is still running when the range ends comes last when asked for.
            var utcDays = new UtcStandardTimePeriodicCalendar(TimeSpan.FromDays(1), TimeSpan.FromHours(6));
            // On 2 January at 12:00 the day that began at 06:00 is still running. Passing true
            // adds its end, 06:00 on 3 January, as the last item.
            Assert.Equal(new[] { Utc(2024, 1, 1, 6), Utc(2024, 1, 2, 6), Utc(2024, 1, 3, 6) },
                         utcDays.CreatePeriodicSequenceTime(Utc(2024, 1, 1, 0), Utc(2024, 1, 2, 12), true));

            // Months starting at local midnight on the 1st; adding a local day keeps the wall clock across the change.
            var months = new RecurrentPeriodCalendar(new MonthlyRecurringPeriod(MonthlyRecurringPeriodValue.Each1Months, RecurringPeriodDayOffset.Day1, TimeSpan.Zero), parisTime);
            // Local midnights on 1 February and 1 March are at 23:00 UTC, and on 1 April at 22:00
            // UTC once summer time applies. 1 May lies after the range end, so with false it is
            // left out.
            Assert.Equal(new[] { Utc(2024, 1, 31, 23), Utc(2024, 2, 29, 23), Utc(2024, 3, 31, 22) },
                         months.CreatePeriodicSequenceTime(Utc(2024, 1, 15, 0), Utc(2024, 4, 15, 0), false));
            // 23:00 UTC on 30 March is midnight on 31 March in Paris. One local day later is
            // midnight CEST on 1 April, which is 22:00 UTC: only 23 hours in UTC.
            Assert.Equal(Utc(2024, 3, 31, 22), months.Add(Utc(2024, 3, 30, 23), TimeSpan.FromDays(1)));

            // A yearly period whose one-year window starts a day before each run.
            var years = new PeriodicTimeWindowCalendar(new YearlyRecurringPeriod(Month.January, RecurringPeriodDayOffset.Day1, TimeSpan.Zero),
                                                       new TimePeriod(1, TimePeriodUnit.Years), new TimePeriodOffset(1, TimePeriodUnit.Days, false),
                                                       new TimeService(TimeZoneInfo.Utc));
            Assert.Equal(Utc(2025, 1, 1, 0), years.Calendar.GetNext(Utc(2024, 1, 1, 0)));
            // The window starts one day before the 1 January 2024 run, on 31 December 2023.
            Assert.Equal(Utc(2023, 12, 31, 0), years.GetInputDataStartTime(Utc(2024, 1, 1, 0)));
            // A one-year window from 31 December 2023 ends on 31 December 2024.
            Assert.Equal(Utc(2024, 12, 31, 0), years.GetInputDataEndTime(Utc(2024, 1, 1, 0)));

            // A month's offset moves the window's start back a month, as a day's does a day.
            var monthly = new PeriodicTimeWindowCalendar(new MonthlyRecurringPeriod(MonthlyRecurringPeriodValue.Each1Months, RecurringPeriodDayOffset.Day1, TimeSpan.Zero),
                                                         new TimePeriod(1, TimePeriodUnit.Months), new TimePeriodOffset(1, TimePeriodUnit.Months, false),
                                                         new TimeService(TimeZoneInfo.Utc));
            // A one-month offset from 15 January gives 15 December of the year before.
            Assert.Equal(Utc(2023, 12, 15, 0), monthly.GetInputDataStartTime(Utc(2024, 1, 15, 0)));
        }

        [Fact]
        public void SystemTimeZoneAcceptsAKnownIdAndRefusesAnUnknownOne()
        {
            var zone = new SystemTimeZone("Europe/Paris");

            // In July, Paris is two hours ahead of UTC, so 10:00 UTC is 12:00 local.
            Assert.Equal(new DateTime(2024, 7, 1, 12, 0, 0), zone.ConvertTimeFromUtc(Utc(2024, 7, 1, 10)));
            // The local time 02:30 on 31 March 2024 does not exist, because the clocks skip that
            // hour, so no UTC instant is returned.
            Assert.Null(zone.ConvertTimeToUtc(new DateTime(2024, 3, 31, 2, 30, 0)));
            Assert.Throws<TimeZoneNotFoundException>(() => new SystemTimeZone("Atlantis/Nowhere"));
        }
    }
}
