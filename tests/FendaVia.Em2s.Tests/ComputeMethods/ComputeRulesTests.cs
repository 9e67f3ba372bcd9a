/*
 * Exercises compute rules through ComputeSite: aggregation refuses null options, both integrals
 * follow the hours-or-seconds option, and a daily state duration counts the sample before the
 * period only when ExtendPreviousValue is set. Each test loads its series together into a new
 * site, saves raw samples and computes one period at Day.
 */
using FendaVia.Em2s.ComputeMethods.Aggregation;
using FendaVia.Em2s.ComputeMethods.Standard;
using FendaVia.Em2s.ComputeMethods.State;
using FendaVia.Em2s.TimeSeries;
using Xunit;
using static FendaVia.Em2s.Tests.ComputeMethods.ComputeSite;

namespace FendaVia.Em2s.Tests.ComputeMethods
{
    public class ComputeRulesTests
    {
        /// <summary>
        /// Midnight UTC, from which every sample is placed by an hour offset; negative offsets fall
        /// on the day before.
        /// </summary>
        private static readonly DateTime Day = Utc(2024, 1, 1);

        private static DataSample<double> Sample(double hours, double value) => new(Day.AddHours(hours), value);

        [Fact]
        public void AggregateRefusesNullOptionsAsAnArgument() =>
            Assert.Throws<ArgumentNullException>(() => TimeSeriesCompute.Aggregate(AggregateType.Sum, [Sample(0, 1)], null));

        /// <summary>
        /// In seconds each integral is 3600 times larger, so 15 becomes 54000.
        /// </summary>
        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 3600)]
        public void BothIntegralsAreInHoursOrInSecondsAsTheComputationOptionsSay(bool inSeconds, double unit)
        {
            var flow = new ScalarTimeSeries();
            ScalarTimeSeries Integral(AggregateType type) =>
                new() { ComputeMethod = new PeriodicAggregationComputeMethod { InputTimeSeries = { flow }, AggregateType = type, Period = new HourRecurringPeriodConfiguration() } };
            var (trapezoid, rectangle) = (Integral(AggregateType.TrapezoidalIntegral), Integral(AggregateType.RectangleIntegral));
            var site = new ComputeSite(TimeZoneInfo.Utc, integralInSeconds: inSeconds);
            site.Load(flow, trapezoid, rectangle);
            // For the hour from 10 to 20, the trapezoid gives (10 + 20) / 2 × 1 = 15 and the
            // rectangle keeps the first value, 10 × 1 = 10.
            Save(flow, Sample(0, 10), Sample(1, 20));

            Assert.Equal([15 * unit], Values(site.Compute(trapezoid, Day, Day)));
            Assert.Equal([10 * unit], Values(site.Compute(rectangle, Day, Day)));
        }

        [Fact]
        public void TheSampleBeforeThePeriodIsTakenOnlyWhenThePolicyAsksForIt()
        {
            var pump = new ScalarTimeSeries();
            ScalarTimeSeries HoursOn(bool extend) =>
                new() { ComputeMethod = new PeriodicStateDurationComputeMethod { StateTimeSeries = pump, ExtendPreviousValue = extend, Period = new DailyRecurringPeriodConfiguration() } };
            var (fromFirstSample, fromPeriodStart) = (HoursOn(false), HoursOn(true));
            var site = new ComputeSite(TimeZoneInfo.Utc);
            site.Load(pump, fromFirstSample, fromPeriodStart);
            // The pump is on from 22:00 the day before, off at 03:00 and on again at 20:00.
            // Without the previous value only 20:00 to 24:00 counts, which is 4 hours; with it,
            // 00:00 to 03:00 is added, so the total is 3 + 4 = 7.
            Save(pump, Sample(-2, 1), Sample(3, 0), Sample(20, 1));

            Assert.Equal([4], Values(site.Compute(fromFirstSample, Day, Day)));
            Assert.Equal([7], Values(site.Compute(fromPeriodStart, Day, Day)));
        }
    }
}
