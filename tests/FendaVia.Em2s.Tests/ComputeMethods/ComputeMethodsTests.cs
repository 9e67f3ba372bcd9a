/*
 * Checks each kind of compute method against values worked out by hand from small sample sets.
 * Test one calls the aggregation functions directly on an array of samples. The other tests build
 * plain input ScalarTimeSeries and computed series whose ComputeMethod points at those inputs.
 * They load everything into a ComputeSite in UTC, save samples into the inputs, and compare
 * site.Compute over a time range with the expected values in time order.
 */
using FendaVia.Em2s.ComputeMethods;
using FendaVia.Em2s.ComputeMethods.Aggregation;
using FendaVia.Em2s.ComputeMethods.Standard;
using FendaVia.Em2s.ComputeMethods.State;
using FendaVia.Em2s.TimeSeries;
using Xunit;
using static FendaVia.Em2s.Tests.ComputeMethods.ComputeSite;

namespace FendaVia.Em2s.Tests.ComputeMethods
{
    public class ComputeMethodsTests
    {
        private static readonly DateTime Day = Utc(2024, 1, 1);

        /// <summary>
        /// Hours are offsets from Day, so fractional hours such as 0.5 place a sample at half past.
        /// </summary>
        private static DataSample<double> Sample(double hours, double value) => new(Day.AddHours(hours), value);

        [Fact]
        public void AggregationsKeepTheValidSamplesOrRefuseMissingOnesAndJudgeValidityAgainstTheThreshold()
        {
            // Index 1 is marked invalid and index 2 missing, so 3 of the 5 samples are valid;
            // later lines rely on these positions.
            DataSample<double>[] samples = [Sample(0, 2), DataSample.Create(Day.AddHours(1), 40d).Invalid(), DataSample<double>.CreateMissing(Day.AddHours(2)), Sample(3, 6), Sample(4, 9)];
            // The threshold defaults to 60. Three valid of five samples is 60 percent, so 60
            // passes and 61 fails.
            DataSample<double> Compute(AggregateType type, byte threshold = 60) =>
                TimeSeriesCompute.Aggregate(type, samples, new TimeSeriesComputeAggregationOptions { Time = Day, ValidityThreshold = threshold });

            AggregateType[] types = [AggregateType.Sum, AggregateType.Average, AggregateType.Minimum, AggregateType.Maximum, AggregateType.Median, AggregateType.StandardDeviation, AggregateType.Count, AggregateType.TrapezoidalIntegral];
            // Sum 2+6+9=17 skips the invalid 40 and the missing sample, and Average is 17/3.
            // StandardDeviation divides by 3: squared deviations from 5.667 total 24.667, giving
            // sqrt(8.222)=2.867. Count is 5, every sample. The hourly trapezoid keeps the invalid
            // 40 but bridges the missing hour: (2+40)/2 + (40+6)/2·2 + (6+9)/2 = 21+46+7.5 = 74.5.
            Assert.Equal([17, 5.666667, 2, 9, 6, 2.867442, 5, 74.5], types.Select(type => Math.Round(Compute(type).Value, 6)));
            Assert.True(Compute(AggregateType.Sum).IsValid);
            Assert.False(Compute(AggregateType.Sum, threshold: 61).IsValid);
            // One present sample bounds no interval, whatever missing samples come with it.
            Assert.True(TimeSeriesCompute.Aggregate(AggregateType.RectangleIntegral, [samples[0], samples[2]], new TimeSeriesComputeAggregationOptions { Time = Day }).IsMissing);

            // With the missing sample in the input, this Sum comes back missing instead of
            // skipping it.
            Assert.True(TimeSeriesAggregation.Aggregate(AggregateType.Sum, Day, samples).IsMissing);
            // Without the missing sample, the median still takes the invalid 40: sorted 2, 6, 9,
            // 40 gives (6+9)/2=7.5, and the result is flagged invalid.
            var median = TimeSeriesAggregation.Aggregate(AggregateType.Median, Day, samples.Where(sample => !sample.IsMissing).ToArray());
            Assert.Equal((7.5, false), (median.Value, median.IsValid));
        }

        [Fact]
        public void ScalarAggregationAndTimeSpanAggregationComputeSeries()
        {
            var (a, b) = (new ScalarTimeSeries(), new ScalarTimeSeries());
            // The sum is taken at each timestamp of either input, with b's last value carried:
            // 1+10, 5+10 at half past, then 3+20.
            var sum = new ScalarTimeSeries { ComputeMethod = new ScalarAggregation { AggregateType = AggregateType.Sum, Input = { a, b } } };
            // The expected [1, 5] shows that the result at t covers the hour ending at t, start
            // excluded: (−1h, 0] holds only 1, and (0, 1h] holds 5 and 3.
            var hourlyMaximum = new ScalarTimeSeries { ComputeMethod = new ScalarTimeSpanAggregation { InputTimeSeries = a, TimeSpan = TimeSpan.FromHours(1), AggregateType = AggregateType.Maximum } };
            var site = new ComputeSite(TimeZoneInfo.Utc);
            site.Load(a, b, sum, hourlyMaximum);
            Save(a, Sample(0, 1), Sample(0.5, 5), Sample(1, 3));
            Save(b, Sample(0, 10), Sample(1, 20));

            Assert.Equal([11, 15, 23], Values(site.Compute(sum, Day, Day.AddHours(1))));
            Assert.Equal([1, 5], Values(site.Compute(hourlyMaximum, Day, Day.AddHours(1))));
        }

        [Fact]
        public void InstantRollingAndRunningAggregationsComputeAtEachInputSample()
        {
            var (a, b) = (new ScalarTimeSeries(), new ScalarTimeSeries());
            // Averages at every input timestamp, with b's previous value extended: (1+3)/2=2,
            // (2+3)/2=2.5, (4+6)/2=5, (8+6)/2=7, (16+6)/2=11.
            var average = new ScalarTimeSeries { ComputeMethod = new InstantAggregationComputeMethod { AggregateType = AggregateType.Average, InputTimeSeries = { a, b }, ExtendPreviousValue = true } };
            // This one-hour window includes both ends: at hour 1 it sums 1+2+4=7, at hour 2 it
            // sums 4+8=12.
            var rolling = new ScalarTimeSeries { ComputeMethod = new InstantRollingAggregationComputeMethod { InputTimeSeries = a, AggregateType = AggregateType.Sum, TimeWindow = new TimePeriod(1, TimePeriodUnit.Hours) } };
            // The running sum grows 1, 3, 7, 15 through the first day and starts again with 16 at
            // the next midnight.
            var running = new ScalarTimeSeries { ComputeMethod = new InstantRunningAggregationComputeMethod { InputTimeSeries = a, AggregateType = AggregateType.Sum, Period = new DailyRecurringPeriodConfiguration() } };
            var site = new ComputeSite(TimeZoneInfo.Utc);
            site.Load(a, b, average, rolling, running);
            Save(a, Sample(0, 1), Sample(0.5, 2), Sample(1, 4), Sample(2, 8), Sample(24, 16));
            Save(b, Sample(0, 3), Sample(1, 6));

            Assert.Equal([2, 2.5, 5, 7, 11], Values(site.Compute(average, Day, Day.AddHours(24))));
            Assert.Equal([1, 3, 7, 12, 16], Values(site.Compute(rolling, Day, Day.AddHours(24))));
            Assert.Equal([1, 3, 7, 15, 16], Values(site.Compute(running, Day, Day.AddHours(24))));
        }

        [Fact]
        public void PeriodicAggregationsSumEachDayOrSinceTheLastReset()
        {
            var (flow, reset) = (new ScalarTimeSeries(), new ScalarTimeSeries());
            var daily = new ScalarTimeSeries { ComputeMethod = new PeriodicAggregationComputeMethod { InputTimeSeries = { flow }, AggregateType = AggregateType.Sum, Period = new DailyRecurringPeriodConfiguration() } };
            var sinceReset = new ScalarTimeSeries { ComputeMethod = new PeriodicAggregationWithResetComputeMethod { InputTimeSeries = { flow }, ResetTimeSeries = reset, AggregateType = AggregateType.Sum, Period = new DailyRecurringPeriodConfiguration() } };
            var site = new ComputeSite(TimeZoneInfo.Utc);
            site.Load(flow, reset, daily, sinceReset);
            // Per-day sums: 1+2=3, 4+2=6, 8+16=24, one result each for Day, Day+1 and Day+2.
            Save(flow, Sample(1, 1), Sample(12, 2), Sample(25, 4), Sample(32, 2), Sample(49, 8), Sample(60, 16));
            // The reset at hour 30 drops the 4 from hour 25, so day two gives 2. With no later
            // reset, day three keeps accumulating from it: 2+8+16=26.
            Save(reset, Sample(30, 1));

            Assert.Equal([3, 6, 24], Values(site.Compute(daily, Day, Day.AddDays(2))));
            Assert.Equal([3, 2, 26], Values(site.Compute(sinceReset, Day, Day.AddDays(2))));
        }

        [Fact]
        public void StateCountAndDurationFollowAnOnOffSeries()
        {
            var pump = new ScalarTimeSeries();
            var starts = new ScalarTimeSeries { ComputeMethod = new PeriodicStateCountComputeMethod { StateTimeSeries = pump, TrackedChangeState = EquipmentChangeState.OffToOn, Period = new DailyRecurringPeriodConfiguration() } };
            var hoursOn = new ScalarTimeSeries { ComputeMethod = new PeriodicStateDurationComputeMethod { StateTimeSeries = pump, Period = new DailyRecurringPeriodConfiguration() } };
            var site = new ComputeSite(TimeZoneInfo.Utc);
            site.Load(pump, starts, hoursOn);
            // Off-to-on changes at hours 2, 10 and 22 give 3 starts. On-time is 3 (2–5) + 2
            // (10–12) + 2 (22 to the day's end) = 7 hours.
            Save(pump, Sample(0, 0), Sample(2, 1), Sample(5, 0), Sample(10, 1), Sample(12, 0), Sample(22, 1));

            Assert.Equal([3], Values(site.Compute(starts, Day, Day)));
            Assert.Equal([7], Values(site.Compute(hoursOn, Day, Day)));
        }

        [Fact]
        public void IndexDifferenceCountsAcrossAMeterRollOver()
        {
            var index = new ScalarTimeSeries();
            // Day one is 980−900=80. Day two crosses the maximum: (999+1−980)+30=50.
            var consumption = new ScalarTimeSeries { ComputeMethod = new PeriodicIndexDifferenceComputeMethod { IndexTimeSeries = index, IndexMaximum = 999, Period = new DailyRecurringPeriodConfiguration() } };
            var site = new ComputeSite(TimeZoneInfo.Utc);
            site.Load(index, consumption);
            Save(index, Sample(0, 900), Sample(24, 980), Sample(48, 30));

            Assert.Equal([80, 50], Values(site.Compute(consumption, Day, Day.AddDays(1))));
        }

        [Fact]
        public void TableConversionResamplingAndDailyYearVariationComputeFromTheirInput()
        {
            var level = new ScalarTimeSeries();
            // Levels interpolate between rows: 4 gives 40, 12 gives 100+0.2·50=110, and 30, above
            // the last row, gives that row's 150.
            var volume = new ScalarTimeSeries { ComputeMethod = new ScalarTableConversion { InputTimeSeries = level, ConversionTable = { new(0, 0), new(10, 100), new(20, 150) } } };
            ScalarTimeSeries Resampled(ResamplingType type) =>
                new() { ComputeMethod = new ResamplingComputeMethod { InputTimeSeries = level, ResamplingType = type, Period = new HourRecurringPeriodConfiguration() } };
            // At hour 1, linear interpolation between 4 (at 0.5) and 12 (at 1.5) gives 8, previous
            // gives 4 and next gives 12. At hour 2 all three take the exact sample 30.
            var (linear, previous, next) = (Resampled(ResamplingType.LinearInterpolation), Resampled(ResamplingType.PreviousValue), Resampled(ResamplingType.NextValue));
            var daily = new ScalarTimeSeries();
            var variation = new ScalarTimeSeries { ComputeMethod = new DailyYearVariationComputeMethod { InputTimeSeries = daily } };
            var sameWeekday = new ScalarTimeSeries { ComputeMethod = new DailyYearVariationComputeMethod { InputTimeSeries = daily, SimilarWeekday = true } };
            var site = new ComputeSite(TimeZoneInfo.Utc);
            site.Load(level, volume, linear, previous, next, daily, variation, sameWeekday);

            Save(level, Sample(0.5, 4), Sample(1.5, 12), Sample(2, 30));
            Assert.Equal([40, 110, 150], Values(site.Compute(volume, Day, Day.AddHours(3))));
            Assert.Equal([8, 30], Values(site.Compute(linear, Day.AddHours(1), Day.AddHours(2))));
            Assert.Equal([4, 30], Values(site.Compute(previous, Day.AddHours(1), Day.AddHours(2))));
            Assert.Equal([12, 30], Values(site.Compute(next, Day.AddHours(1), Day.AddHours(2))));

            // 1 March 2024 is a Friday; a year before, 1 March was a Wednesday and 3 March the Friday.
            Save(daily, new DataSample<double>(Utc(2023, 3, 1), 80), new DataSample<double>(Utc(2023, 3, 3), 90), new DataSample<double>(Utc(2024, 3, 1), 100));
            // The variation is a difference, 100−80=20. 2 March has no daily value, so its result
            // is NaN.
            Assert.Equal([20, double.NaN], Values(site.Compute(variation, Utc(2024, 3, 1), Utc(2024, 3, 2))));
            // Matching the weekday pairs the Friday with 3 March 2023: 100−90=10.
            Assert.Equal([10], Values(site.Compute(sameWeekday, Utc(2024, 3, 1), Utc(2024, 3, 1))));
        }

        [Fact]
        public void CodedInstantAndPeriodicMethodsOfAnAttachedEntityComputeItsSeries()
        {
            var pump = new Pump();
            var site = new ComputeSite(TimeZoneInfo.Utc);
            // The pump itself is loaded with its series, so its coded methods can reach Flow.
            site.Load(pump, pump.Flow, pump.Doubled, pump.HourlyMaximum);
            Save(pump.Flow, Sample(0, 1), Sample(0.5, 5), Sample(1, 3));

            // Doubled gives twice each flow sample, and HourlyMaximum at hour 1 takes 5 from the 5
            // and 3 in that hour.
            Assert.Equal([2, 10, 6], Values(site.Compute(pump.Doubled, Day, Day.AddHours(1))));
            Assert.Equal([5], Values(site.Compute(pump.HourlyMaximum, Day.AddHours(1), Day.AddHours(1))));
        }
    }
}
