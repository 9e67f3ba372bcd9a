/*
 * Computes how long a span of Value years or months lasts when measured from a start date. Both
 * unit overrides take the start as computeDate minus offset and build a yearly or monthly
 * recurring period from it. GetDurationUsingRecurringPeriod then steps that period forward Value
 * times and restores any start day above 28 where the month allows.
 */
using System;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.ComputeMethods
{
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.TimePeriod))]
    [DataContract(Namespace = "http://schemas.fendavia.example/em2s/1.0.0")]
    public class TimePeriod : TimePeriodBase
    {
        public TimePeriod()
        { }

        public TimePeriod(int value, TimePeriodUnit units)
            : base(value, units)
        { }

        protected override TimeSpan GetTimeSpanDurationWhenTimePeriodUnitIsYears(DateTime computeDate, TimeSpan offset)
        {
            var startYearTimePeriod = computeDate.Add(-offset);
            var day = (RecurringPeriodDayOffset)startYearTimePeriod.Day;
            // The recurring period is built with the day capped at 28; the real day is put back
            // later by CheckDateAndAdjustDayWhenDayIsGreaterThan28.
            if (startYearTimePeriod.Day > 28)
            {
                day = RecurringPeriodDayOffset.NumberOfDayOf28;
            }
            var yearRecurringPeriod = new YearlyRecurringPeriod((Month)startYearTimePeriod.Month, day, TimeSpan.Zero);
            return GetDurationUsingRecurringPeriod(yearRecurringPeriod, startYearTimePeriod);
        }

        protected override TimeSpan GetTimeSpanDurationWhenTimePeriodUnitIsMonths(DateTime computeDate, TimeSpan offset)
        {
            var startMonthTimePeriod = computeDate.Add(-offset);
            var day = (RecurringPeriodDayOffset)startMonthTimePeriod.Day;
            if (startMonthTimePeriod.Day > 28)
            {
                day = RecurringPeriodDayOffset.NumberOfDayOf28;
            }
            var monthRecurringPeriod = new MonthlyRecurringPeriod(MonthlyRecurringPeriodValue.Months1, day, TimeSpan.Zero);
            return GetDurationUsingRecurringPeriod(monthRecurringPeriod, startMonthTimePeriod);
        }

        private TimeSpan GetDurationUsingRecurringPeriod(RecurringPeriod recurringPeriod, DateTime baseDate)
        {
            // The span starts at the previous occurrence, searched from one second past baseDate.
            DateTime previou = recurringPeriod.GetPrevious(baseDate.AddSeconds(1), TimeZoneInfo.Utc);
            DateTime current = baseDate;
            // Each pass moves to the next occurrence after current, so Value 0 leaves current at
            // baseDate.
            for (int i = 0; i < Value; i++)
            {
                current = recurringPeriod.GetNext(current.AddSeconds(1), TimeZoneInfo.Utc);
                current = CheckDateAndAdjustDayWhenDayIsGreaterThan28(current, baseDate);
            }

            previou = CheckDateAndAdjustDayWhenDayIsGreaterThan28(previou, baseDate);
            return new TimeSpan(current.Ticks - previou.Ticks);
        }

        private DateTime CheckDateAndAdjustDayWhenDayIsGreaterThan28(DateTime date, DateTime baseDate)
        {
            // A start on the 30th gives Feb 28, which stays because February is shorter, and Mar
            // 28, which becomes Mar 30. The result is always marked Utc.
            if (date.Day < baseDate.Day && DateTime.DaysInMonth(date.Year, date.Month) >= baseDate.Day)
            {
                return new DateTime(date.Year, date.Month, baseDate.Day, date.Hour, date.Minute, date.Second, DateTimeKind.Utc);
            }

            return date;
        }
    }
}
