/*
 * Checks one time-series rule per test on scalar series bound to a TimeSeriesTestStore: locks,
 * deferred raw saving, forecast ingest, user validator windows, the validation workflow with its
 * gap filler, the dependency graph and the caching repository. Times are counted in minutes from a
 * fixed UTC start through T and S, and Values strips the times so that sample sequences compare as
 * plain arrays.
 */
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.DataContainers;
using FendaVia.Em2s.TimeSeries.ForecastData;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FeatureManagement;
using Xunit;

namespace FendaVia.Em2s.Tests.TimeSeries
{
    /// <summary>
    /// The rules and branches the time-series jobs rest on.
    /// </summary>
    public class TimeSeriesRuleTests
    {
        private static readonly DateTime Start = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// T(20) is twenty minutes after Start; S(20, 2) is the value 2 at that time.
        /// </summary>
        private static DateTime T(int minutes) => Start.AddMinutes(minutes);

        private static DataSample<double> S(int minutes, double value) => new DataSample<double>(T(minutes), value);

        private static double[] Values(IEnumerable<DataSample<double>> samples) => samples.Select(sample => sample.Value).ToArray();

        [Fact]
        public async Task ALockRefusesEverySaveAndDeletionReachingIntoTheLockedRange()
        {
            var a = new ScalarTimeSeries { Name = "a" };
            var b = new ScalarTimeSeries { Name = "b" };
            var store = new TimeSeriesTestStore(a, b);
            // Minute 20 is saved twice, first as 2 and then as 3 with the User status.
            a.SaveDataSamples([S(0, 1), S(20, 2)]);
            a.SaveDataSamples([new DataSample<double>(T(20), 3, DataSampleStatus.User)]);
            // From the assertions below, a lock up to minute 10 refuses every save or deletion
            // that reaches minute 10 or earlier, while one starting at minute 11 goes through.
            await a.LockDataSamplesAsync(T(10));
            var manager = store.Services.GetRequiredService<ITimeSeriesManager>();

            // One locked series refuses the whole batch.
            await Assert.ThrowsAsync<TimeSeriesLockException>(() => manager.SaveDataSamplesAsync(
                [new TimeSeriesDataSamples<double>(b, [S(0, 5)]), new TimeSeriesDataSamples<double>(a, [S(5, 5), S(30, 5)])], null));
            Assert.Empty(b.GetDataSamples(new IntervalTimeSeriesQuery(T(0), T(30))));

            // A deletion from minute 10, or one from the beginning with only an end, both reach
            // the lock.
            await Assert.ThrowsAsync<TimeSeriesLockException>(() => a.DeleteDataSamplesAsync(new DataSamplesDeletionCriteria(T(10), T(30))));
            await Assert.ThrowsAsync<TimeSeriesLockException>(() => a.DeleteDataSamplesAsync(new DataSamplesDeletionCriteria(toTime: T(30))));
            var options = new TimeSeriesDataSamplesStatusRecordsDeletionOptions();
            await Assert.ThrowsAsync<TimeSeriesLockException>(() => a.DeleteDataSamplesStatusRecordsAsync(new DataSamplesStatusRecordsDeletionCriteria(toTime: T(30)), options));
            await Assert.ThrowsAsync<TimeSeriesLockException>(() => a.DeleteDataSamplesStatusRecordsAsync(new DataSamplesStatusRecordsDeletionCriteria(T(10)), options));

            await a.DeleteDataSamplesStatusRecordsAsync(new DataSamplesStatusRecordsDeletionCriteria(T(11)), options);
            // Only one sample lies after minute 11, the one at minute 20.
            Assert.Equal(1, (await a.DeleteDataSamplesAsync(new DataSamplesDeletionCriteria(T(11)))).Count);
            // Even with the status records included, only the minute 0 sample remains, the one the
            // lock kept.
            Assert.Equal([1], Values(a.GetDataSamples(new IntervalTimeSeriesQuery(T(0), T(30)) { IncludeRecordByStatus = true })));
        }

        [Fact]
        public void ASourceWhoseValidatorsReadOtherSamplesSavesRawSamplesOrDefersThemWhenTheFeatureIsOn()
        {
            // A local function, so both series are built alike and differ only in the services
            // behind them.
            TimeSeriesBase<double> Series() => new ScalarTimeSeries
            {
                Name = "a",
                Source = new NoneDataConnectorSource(),
                Validators = { new ScalarSlopeValidator { MaximumLastDataSampleTimeSpan = TimeSpan.FromHours(1), SlopeTimeSpan = TimeSpan.FromMinutes(1), MaxSlopeValue = 1 } },
            };
            // A jump from 1 to 1000 within five minutes, against a maximum slope of 1.
            DataSample<double>[] steep = [S(0, 1), S(5, 1000)];

            var a = Series();
            _ = new TimeSeriesTestStore(a);
            // Without the feature, the source stores both raw samples straight away and their
            // final results are valid.
            Assert.All(a.Source.SaveDataSamples(steep), saved => Assert.True(saved.Final.IsValid));
            Assert.Equal([1, 1000], Values(a.GetDataSamples(new IntervalTimeSeriesQuery(T(0), T(5)))));

            var deferred = Series();
            // Setting this feature flag in the configuration that AddFeatureManagement reads turns
            // deferral on.
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["FeatureManagement:DeferRawSamplesSavingBeforeComputation"] = "true" }).Build();
            var store = new TimeSeriesTestStore(
                services => services.AddSingleton<IConfiguration>(configuration).AddLogging().AddSingleton<IDeferredSamplesSavingService, DeferredSamplesSavingService>().AddFeatureManagement(),
                deferred);
            // With deferral, the results come back missing and nothing is stored until the
            // deferred saving runs for the series.
            Assert.All(deferred.Source.SaveDataSamples(steep), saved => Assert.True(saved.Final.IsMissing));
            Assert.Empty(deferred.GetDataSamples(new IntervalTimeSeriesQuery(T(0), T(5))));
            store.Services.GetRequiredService<IDeferredSamplesSavingService>().ExecuteDeferredObservedSampleSavingAsync(deferred).Wait();
            Assert.Equal([1, 1000], Values(deferred.GetDataSamples(new IntervalTimeSeriesQuery(T(0), T(5)))));
        }

        [Fact]
        public async Task ForecastSamplesIngestedThroughASourceAreValidatedAndGapFilledInTheirForecast()
        {
            var a = new ScalarTimeSeries
            {
                Name = "a",
                Source = new NoneDataConnectorSource(),
                Validators = { new ScalarMinMaxValidator { MaxValue = 100 } },
                GapFiller = new ScalarDefaultValueGapFiller { DefaultValue = -1 },
            };
            _ = new TimeSeriesTestStore(a);

            // 500 exceeds the maximum of 100, so the validator rejects it and the gap filler puts
            // -1 in its place, while 5 passes.
            var saved = await a.Source.SaveForecastDataSamplesAsync(new ForecastDataSamples<double>(new Forecast(T(0)), [S(60, 5), S(120, 500)]));

            Assert.Equal([5, -1], saved.Select(sample => sample.Final.Value));
            var read = await a.GetForecastDataSamplesAsync(new TimeSeriesForecastDataIntervalQuery(T(0), T(0), T(120)));
            Assert.Equal([5, -1], Values(read.DataSamples));
            // The forecast is kept apart from the observed samples, so the plain query over the
            // same interval finds nothing.
            Assert.Empty(a.GetDataSamples(new IntervalTimeSeriesQuery(T(0), T(120))));
        }

        [Fact]
        public void UserValidatorsAreUniqueAndANewWindowTrimsTheOneItOverlaps()
        {
            var a = new ScalarTimeSeries { Name = "a", Source = new NoneDataConnectorSource() };
            _ = new TimeSeriesTestStore(a);
            DateTime from = DateTimeHelper.UtcNowInSeconds.AddHours(1);
            // The two windows overlap from minute 5 to minute 10 after from.
            var first = new ForcedValuesUserValidator<double>(from, from.AddMinutes(10)) { Value = new ForcedValue<double>(1) };
            var second = new ForcedValuesUserValidator<double>(from.AddMinutes(5), from.AddMinutes(20)) { Value = new ForcedValue<double>(2) };
            a.UserValidatorManager.Add(first);
            a.UserValidatorManager.Add(second);
            // Adding the same validator twice, or cancelling one that was never added, throws.
            Assert.Throws<InvalidOperationException>(() => a.UserValidatorManager.Add(second));
            Assert.Throws<InvalidOperationException>(() => a.UserValidatorManager.Cancel(new ForcedValuesUserValidator<double>(from, from)));

            // The second window trims the first to end one second before it starts, at minute 5
            // less a second.
            Assert.Equal(from.AddMinutes(5).AddSeconds(-1), first.EndTime);
            var saved = a.Source.SaveDataSamples([new DataSample<double>(from, 0), new DataSample<double>(from.AddMinutes(7), 0), DataSample<double>.CreateMissing(from.AddMinutes(8))]);
            // The sample at from falls in the first window and is forced to 1, minute 7 falls in
            // the second and is forced to 2, and the missing sample at minute 8 stays missing with
            // value 0.
            Assert.Equal([1, 2, 0], saved.Select(sample => sample.Final.Value));
            Assert.True(saved[2].Final.IsMissing);
        }

        [Fact]
        public void TheWorkflowLeavesInvalidSamplesToTheGapFillerAndARepairSkipsIt()
        {
            ScalarTimeSeries Series(GapFillerBase<double> replacementFunction) => new ScalarTimeSeries
            {
                Name = "a",
                Source = new NoneDataConnectorSource(),
                Validators = { new ScalarMinMaxValidator { MaxValue = 100, ReplacementFunction = replacementFunction } },
                GapFiller = new ScalarDefaultValueGapFiller { DefaultValue = -1 },
            };
            var a = Series(null);
            var repaired = Series(new ScalarDefaultValueGapFiller { DefaultValue = 50 });
            _ = new TimeSeriesTestStore(a, repaired);

            // An already invalid sample is not validated again, so it keeps its tags, and the gap filler replaces it.
            Assert.Equal(-1, a.Source.SaveDataSample(S(0, 5).Create().Invalid().WithTag("given")).Final.Value);
            // This query reads the stored raw record, which still carries the tag.
            var raw = new IntervalTimeSeriesQuery(T(0), T(0)) { Status = { Includes = { DataSampleStatus.Raw } }, IncludeRecordByStatus = true };
            Assert.Equal(["given"], a.GetDataSamples(raw).Single().Tags);

            // Once a replacement function repairs a sample, the batch's gap filler does not run.
            var saved = repaired.Source.SaveDataSamples([S(10, 500), DataSample<double>.CreateMissing(T(20))]);
            Assert.Equal(50, saved[0].Final.Value);
            Assert.True(saved[1].Final.IsMissing);
        }

        [Fact]
        public void TheGraphRefusesComputedSeriesWithoutInputsAndInputsForASourceAndSeriesOutsideIt()
        {
            var a = new ScalarTimeSeries { Name = "a", Source = new NoneDataConnectorSource() };
            var noInputs = new ScalarTimeSeries { Name = "none", ComputeMethod = new ScalarAggregation() };
            // A computed series with no inputs is refused by Create, yet it forms no cycle.
            Assert.Throws<ArgumentException>(() => TimeSeriesDependencyGraph.Create([a, noInputs]));
            Assert.Empty(TimeSeriesDependencyGraph.FindCycles([a, noInputs]));

            var outside = new ScalarTimeSeries { Name = "outside", Source = new NoneDataConnectorSource() };
            var b = new ScalarTimeSeries { Name = "b", ComputeMethod = new ScalarAggregation { Input = { outside } } };
            // b's input is not in the list given, which Create refuses; asking for the sources of
            // a series outside the graph is refused too.
            Assert.Throws<InvalidOperationException>(() => TimeSeriesDependencyGraph.Create([a, b]));
            Assert.Throws<ArgumentException>(() => TimeSeriesDependencyGraph.Create([a]).GetSources(outside));

            var self = new ScalarTimeSeries { Name = "self" };
            // The input is set after construction because an object initializer can't read the
            // variable it is assigning.
            self.ComputeMethod = new ScalarAggregation { Input = { self } };
            Assert.Single(TimeSeriesDependencyGraph.FindCycles([self]));
        }

        [Fact]
        public void TheCachingRepositoryReadsWhatLiesBeforeItsDayFromTheStore()
        {
            var a = new ScalarTimeSeries { Name = "a" };
            var store = new TimeSeriesTestStore(a);
            var inner = store.Services.GetRequiredService<ITimeSeriesRepositoryManager>().GetRepository(a);
            TimeSeriesDataContainer container = store.Services.GetRequiredService<ITimeSeriesDataContainerManager>().GetDefaultAsync().Result;
            a.SaveDataSamples([S(0, 1), S(12 * 60, 2), S(48 * 60, 3)]);
            using var caching = new CachingTimeSeriesRepository<double>(store.Services.GetRequiredService<IExecutionApplication>(), inner);
            double[] Read(TimeSeriesQueryBase query) => Values((query is IntervalTimeSeriesQuery interval
                ? caching.GetDataSamplesAsync(container, [a], interval)
                : caching.GetDataSamplesAsync(container, [a], (InstantTimeSeriesQuery)query)).Result.Single().DataSamples);

            Assert.Equal([1, 2, 3], Read(new IntervalTimeSeriesQuery(T(0), T(48 * 60))));
            // The two samples before 24 hours, newest first: the 12-hour value, then the one at
            // minute 0.
            Assert.Equal([2, 1], Read(new InstantTimeSeriesQuery(T(24 * 60)) { DataSampleCount = 2 }));
            // Only the 48-hour sample lies after 24 hours, so asking for two returns one.
            Assert.Equal([3], Read(new InstantTimeSeriesQuery(T(24 * 60)) { AfterTime = true, DataSampleCount = 2 }));
            // Deleting from 12 hours through the caching repository removes the 12- and 48-hour
            // samples, as both the caching read and a direct read of the series show.
            caching.DeleteDataSamplesAsync(container, new TimeSeriesDataSamplesDeletionCriteria { TimeSeries = { new TimeSeriesDataSamplesDeletion(a, new DataSamplesDeletionCriteria(T(12 * 60))) } }, new TimeSeriesDataSamplesDeletionOptions()).Wait();
            Assert.Equal([1], Read(new IntervalTimeSeriesQuery(T(0), T(48 * 60))));
            Assert.Equal([1], Values(a.GetDataSamples(new IntervalTimeSeriesQuery(T(0), T(48 * 60)))));
        }
    }
}
