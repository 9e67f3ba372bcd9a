/*
 * Exercises the time-series sample jobs, each through series loaded into a TimeSeriesTestStore.
 * The jobs covered are saving and reading samples, locks, deletion, validation, gap filling,
 * forced values, forecasts, purging, the dependency graph and the caching repository. All sample
 * times are minute offsets from one fixed UTC start, so expected values can be read straight from
 * the saved ones. Event checks register a TimeSeriesTestEventHandler in the store's services and
 * then wait on what it receives.
 */
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.DataContainers;
using FendaVia.Em2s.TimeSeries.ForecastData;
using Lordetro.Em2s.Bus;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FendaVia.Em2s.Tests.TimeSeries
{
    /// <summary>
    /// The jobs of the time-series samples and their in-memory store, each through the series of a loaded entity store.
    /// </summary>
    public class TimeSeriesJobTests
    {
        private static readonly DateTime Start = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// T(n) is n minutes after the fixed start; S(n, v) is a sample with value v at that time.
        /// </summary>
        private static DateTime T(int minutes) => Start.AddMinutes(minutes);

        private static DataSample<double> S(int minutes, double value) => new DataSample<double>(T(minutes), value);

        /// <summary>
        /// Missing builds a sample at T(n) flagged as missing, which the gap fillers below replace.
        /// </summary>
        private static DataSample<double> Missing(int minutes) => DataSample<double>.CreateMissing(T(minutes));

        /// <summary>
        /// Only the values are compared, in the order the query returns them.
        /// </summary>
        private static double[] Values(IEnumerable<DataSample<double>> samples) => samples.Select(sample => sample.Value).ToArray();

        [Fact]
        public async Task SamplesAreSavedAndReadBackByIntervalAndInstantForOneSeriesOrABatchAndTheSavedEventIsHandled()
        {
            var handler = new TimeSeriesTestEventHandler();
            var a = new ScalarTimeSeries { Name = "a" };
            var b = new ScalarTimeSeries { Name = "b" };
            // The handler is registered as the singleton for the saved event, so the store's event
            // dispatch reaches this instance.
            var store = new TimeSeriesTestStore(services => services.AddSingleton<IInternalEventHandler<IScalarTimeSeriesDataSamplesSaved>>(handler), a, b);

            a.SaveDataSamples([S(0, 1), S(10, 2), S(20, 3)]);
            // Saving at T(10) again replaces the value 2 with 20; the returned result carries the
            // new value as its final sample.
            var replaced = await a.SaveDataSamplesAsync([S(10, 20)]);
            Assert.Equal((20d, T(10)), (replaced.Single().Final.Value, replaced.Single().Final.Time));

            // From T(0) to T(15), only the samples at 0 and 10 are returned, with the replaced
            // value.
            Assert.Equal([1, 20], Values(a.GetDataSamples(new IntervalTimeSeriesQuery(T(0), T(15)))));
            // An instant query with a count of two returns the samples at or before T(20), newest
            // first: 3, then 20.
            Assert.Equal([3, 20], Values(a.GetDataSamples(new InstantTimeSeriesQuery(T(20)) { DataSampleCount = 2 })));
            // With AfterTime, the query takes the samples after T(5) in ascending order: 20 at
            // T(10), then 3 at T(20).
            Assert.Equal([20, 3], Values(a.GetDataSamples(new InstantTimeSeriesQuery(T(5)) { AfterTime = true, DataSampleCount = 2 })));
            // A single instant read at T(15) gives the latest sample at or before it, the one at
            // T(10).
            Assert.Equal(T(10), a.GetDataSample(new InstantTimeSeriesQuery(T(15))).Time);

            var manager = store.Services.GetRequiredService<ITimeSeriesManager>();
            // One call saves to both series; the test passes null as the second argument.
            await manager.SaveDataSamplesAsync([new TimeSeriesDataSamples<double>(b, [S(0, 7)]), new TimeSeriesDataSamples<double>(a, [S(30, 4)])], null);
            // The results come back in the order the series were asked for, b then a.
            var read = await manager.GetDataSamplesAsync<double>([b, a], new IntervalTimeSeriesQuery(T(0), T(30)));
            Assert.Same(b, read[0].TimeSeries);
            Assert.Equal([7], Values(read[0].DataSamples));
            // The sample at T(30) is returned, so the interval's end is included.
            Assert.Equal([1, 20, 3, 4], Values(read[1].DataSamples));

            // Saves to a also raise events, so the wait keeps only an event that holds b's
            // samples.
            var saved = handler.WaitFor<IScalarTimeSeriesDataSamplesSaved>(e => e.SavedDataSamples.Any(s => s.TimeSeriesId == b.Id));
            Assert.Equal((1, 7d), (saved.TimeSeriesDataContainerInfo.Id, saved.SavedDataSamples.Single(s => s.TimeSeriesId == b.Id).DataSamples.Single().Value));
        }

        [Fact]
        public async Task PropertiesGiveTheFirstAndLastSampleTimesAndTheLastComputeTimeAndALockRefusesEarlierSaves()
        {
            var a = new ScalarTimeSeries { Name = "a" };
            _ = new TimeSeriesTestStore(a);
            // A series with nothing saved has no last sample time.
            Assert.Null(a.LastDataSampleTime);

            a.SaveDataSamples([S(0, 1), S(10, 2), S(20, 3)]);
            // Save(T(20)) is what sets LastComputeTime in the assertion below.
            a.Save(T(20));
            Assert.Equal((T(0), T(20), T(20)), (a.FirstDataSampleTime, a.LastDataSampleTime, a.LastComputeTime));

            // Once locked at T(10), a save at T(10) is refused with TimeSeriesLockException, while
            // one at T(11) is accepted. Locking leaves LastComputeTime as it was.
            await a.LockDataSamplesAsync(T(10));
            Assert.Equal(T(10), await a.GetLockTimeAsync(null));
            Assert.Equal(T(20), a.LastComputeTime);
            await Assert.ThrowsAsync<TimeSeriesLockException>(() => a.SaveDataSamplesAsync([S(10, 5)]));
            await a.SaveDataSamplesAsync([S(11, 5)]);

            await a.UnlockDataSamplesAsync();
            Assert.Null(await a.GetLockTimeAsync(null));
            // After unlocking, the save at T(10) that was refused before is accepted.
            await a.SaveDataSamplesAsync([S(10, 5)]);
            // The result is 1, then 5 at T(10), 5 at T(11), and 3.
            Assert.Equal([1, 5, 5, 3], Values(a.GetDataSamples(new IntervalTimeSeriesQuery(T(0), T(20)))));
        }

        [Fact]
        public async Task SamplesAndTheirStatusRecordsAreDeletedInAnInterval()
        {
            var handler = new TimeSeriesTestEventHandler();
            var a = new ScalarTimeSeries { Name = "a" };
            _ = new TimeSeriesTestStore(services => services.AddSingleton<IInternalEventHandler<IScalarTimeSeriesDataSampleDeleted>>(handler), a);
            a.SaveDataSamples([S(0, 1), S(10, 2), S(20, 3), S(30, 4)]);
            // The user-status samples at T(0) and T(30) sit beside the raw ones. With
            // IncludeRecordByStatus both records are read, giving 1 and 10 at T(0), and 4 and 40
            // at T(30).
            a.SaveDataSamples([new DataSample<double>(T(0), 10, DataSampleStatus.User), new DataSample<double>(T(30), 40, DataSampleStatus.User)]);
            var withRecords = new IntervalTimeSeriesQuery(T(0), T(30)) { IncludeRecordByStatus = true };
            Assert.Equal([1, 10, 2, 3, 4, 40], Values(a.GetDataSamples(withRecords)));

            // Deleting from T(5) to T(20) removes the samples at T(10) and T(20), a count of two;
            // the records at T(0) and T(30) stay.
            Assert.Equal(2, a.DeleteDataSamples(new DataSamplesDeletionCriteria(T(5), T(20))).Count);
            Assert.Equal([1, 10, 4, 40], Values(a.GetDataSamples(withRecords)));
            var deleted = handler.WaitFor<IScalarTimeSeriesDataSampleDeleted>(e => e.DeletedDataSamples.Any(d => d.TimeSeriesId == a.Id));
            // The deletion event carries the interval that was asked for and the number of samples
            // removed.
            Assert.Equal((T(5), T(20), 2), (deleted.DeletedDataSamples.Single().Start, deleted.DeletedDataSamples.Single().End, deleted.DeletedDataSamples.Single().Count));

            // The test expects only the record with value 4 at T(30) to go, leaving 1, 10 and 40.
            await a.DeleteDataSamplesStatusRecordsAsync(new DataSamplesStatusRecordsDeletionCriteria(T(25)), new TimeSeriesDataSamplesStatusRecordsDeletionOptions());
            Assert.Equal([1, 10, 40], Values(a.GetDataSamples(withRecords)));
        }

        [Fact]
        public void RawSamplesIngestedThroughASourceRunItsValidatorsAndGapFiller()
        {
            var a = new ScalarTimeSeries
            {
                Name = "a",
                Source = new NoneDataConnectorSource(),
                Validators = { new ScalarMinMaxValidator { MinValue = 0, MaxValue = 100 } },
                GapFiller = new ScalarBackwardStepGapFiller(),
            };
            _ = new TimeSeriesTestStore(a);

            // Saving through the source runs the validators and then the gap filler. 500 is over
            // the maximum of 100, so it is invalid; the sample at T(10) is missing.
            var saved = a.Source.SaveDataSamples([S(0, 5), S(5, 500), Missing(10), S(15, 7)]);

            // The backward step fills both the invalid and the missing sample with 7, the next
            // valid value at T(15), and marks them Reconstructed.
            Assert.Equal([5, 7, 7, 7], saved.Select(sample => sample.Final.Value));
            Assert.Equal([DataSampleStatus.Raw, DataSampleStatus.Reconstructed, DataSampleStatus.Reconstructed, DataSampleStatus.Raw], saved.Select(sample => sample.Final.Status));
            var stored = a.GetDataSamples(new IntervalTimeSeriesQuery(T(0), T(15)) { IncludeRecordByStatus = true });
            // With the status records included, T(5) shows the raw 500 and the reconstructed 7,
            // and T(10) shows 0 for the missing sample and then 7.
            Assert.Equal([5, 500, 7, 0, 7, 7], Values(stored));
            // The invalid raw sample is tagged with the name of the validator that refused it.
            Assert.Equal(["ScalarMinMaxValidator"], stored[1].Tags);
            Assert.False(stored[1].IsValid);
        }

        [Fact]
        public void ValidatorsRejectOutOfRangeStuckSteepAndFaultySamplesAndAReplacementFunctionRepairsThem()
        {
            var a = new ScalarTimeSeries
            {
                Name = "a",
                Source = new NoneDataConnectorSource(),
                Validators = { new ScalarMinMaxValidator { MaxValue = 100, ReplacementFunction = new ScalarDefaultValueGapFiller { DefaultValue = 50 } } },
            };
            var fault = new ScalarTimeSeries { Name = "fault", Source = new NoneDataConnectorSource() };
            var deadband = new ScalarDeadbandValidator { MaxTimeSpan = TimeSpan.FromMinutes(10), MinVariation = 0.5 };
            var slope = new ScalarSlopeValidator { MaximumLastDataSampleTimeSpan = TimeSpan.FromMinutes(10), SlopeTimeSpan = TimeSpan.FromMinutes(1), MinSlopeValue = -1, MaxSlopeValue = 1 };
            var faultValidator = new ScalarFaultValidator { FaultIndicators = { new FaultIndicator(1, fault, ValidityResult.Invalid) } };
            var b = new ScalarTimeSeries { Name = "b", Source = new NoneDataConnectorSource(), Validators = { deadband, slope, faultValidator } };
            _ = new TimeSeriesTestStore(a, b, fault);

            // Instead of the series' gap filler, the validator's replacement function repairs the
            // out-of-range 500. The repaired sample becomes 50, Reconstructed and valid.
            var repaired = a.Source.SaveDataSamples([S(0, 5), S(5, 500)]).Last().Final;
            Assert.Equal((50d, DataSampleStatus.Reconstructed, true), (repaired.Value, repaired.Status, repaired.IsValid));

            // The inputs give the validators the recent history of b and the values of the fault
            // series.
            var inputs = new TimeSeriesInputsDataSamples(new Dictionary<TimeSeriesBase, IReadOnlyList<DataSample>>
            {
                [b] = [S(0, 1), S(5, 1.1), S(10, 1.2)],
                [fault] = [S(0, 0), S(8, 1)],
            });
            bool Valid(ValidatorBase<double> validator, DataSample<double> sample) =>
                validator.Validate(inputs, new DataSampleValidation<double>(sample), DummyValidationContext.Instance);

            // At T(15), the deadband check expects 1.3 to be invalid and 2 to be valid. Within ten
            // minutes, 1.1 to 1.3 varies by only 0.2, under 0.5, while 1.1 to 2 varies by 0.9.
            Assert.Equal([false, true], new[] { Valid(deadband, S(15, 1.3)), Valid(deadband, S(15, 2)) });
            // From 1.2 at T(10), a value of 10 at T(15) rises about 1.76 per minute, past the
            // maximum slope of 1. A value of 1.5 rises 0.06 per minute.
            Assert.Equal([false, true], new[] { Valid(slope, S(15, 10)), Valid(slope, S(15, 1.5)) });
            // The fault series is 0 from T(0) and 1 from T(8). The indicator value 1 therefore
            // makes the sample at T(10) invalid, while the one at T(5) stays valid.
            Assert.Equal([false, true], new[] { Valid(faultValidator, S(10, 1)), Valid(faultValidator, S(5, 1)) });
        }

        [Fact]
        public void ForcedValuesApplyOverTheirWindowAndNoLongerOnceCancelled()
        {
            var a = new ScalarTimeSeries { Name = "a", Source = new NoneDataConnectorSource() };
            _ = new TimeSeriesTestStore(a);
            // The window is set an hour after now, so both saved samples lie in the future.
            DateTime from = DateTimeHelper.UtcNowInSeconds.AddHours(1), to = from.AddHours(1);
            var forced = new ForcedValuesUserValidator<double>(from, to) { Value = new ForcedValue<double>(42), Quality = DataSampleQuality.GoodManual };
            a.UserValidatorManager.Add(forced);

            // The sample at the window's start is forced to 42 with User status and the given
            // quality. The one a second after the window's end keeps its value of 2.
            var saved = a.Source.SaveDataSamples([new DataSample<double>(from, 1), new DataSample<double>(to.AddSeconds(1), 2)]);
            Assert.Equal([42, 2], saved.Select(sample => sample.Final.Value));
            Assert.Equal((DataSampleStatus.User, DataSampleQuality.GoodManual), (saved[0].Final.Status, saved[0].Final.Quality));

            a.UserValidatorManager.Cancel(forced);
            Assert.Equal(UserValidatorState.Canceled, forced.State);
            // After the cancel, a sample inside the window keeps its own value of 3.
            Assert.Equal(3, a.Source.SaveDataSample(new DataSample<double>(from.AddMinutes(1), 3)).Final.Value);
        }

        [Fact]
        public void GapFillersFillMissingAndInvalidSamplesForwardLinearlyBackwardOrWithADefault()
        {
            var a = new ScalarTimeSeries { Name = "a", Source = new NoneDataConnectorSource(), GapFiller = new ScalarForwardStepGapFiller() };
            _ = new TimeSeriesTestStore(a);
            // The series' own history, 10 at T(0), is what a filler uses before the batch's first
            // valid sample.
            a.SaveDataSamples([S(0, 10), Missing(2)]);
            var inputs = new TimeSeriesInputsDataSamples(new Dictionary<TimeSeriesBase, IReadOnlyList<DataSample>>
            {
                [a] = a.GetDataSamples(new IntervalTimeSeriesQuery(T(0), T(2))),
            });
            // In the batch, T(5) and T(15) are missing and 99 at T(20) is marked invalid. The
            // valid values are 20 at T(10) and 40 at T(25), and the interval runs from T(5) to
            // T(25).
            var batch = new DataSamplesGapFilling<double>([Missing(5), S(10, 20), Missing(15), S(20, 99).Create().Invalid(), S(25, 40)], new FiniteIntervalTime(T(5), T(25)));
            double[] Fill(GapFillerBase<double> gapFiller)
            {
                a.GapFiller = gapFiller;
                // Only the replaced samples at T(5), T(15) and T(20) are returned, sorted by time,
                // each Reconstructed.
                var filled = gapFiller.GapFill(inputs, batch, DummyGapFillingContext.Instance).OrderBy(sample => sample.Time).ToArray();
                Assert.Equal([T(5), T(15), T(20)], filled.Select(sample => sample.Time));
                Assert.All(filled, sample => Assert.Equal(DataSampleStatus.Reconstructed, sample.Status));
                return filled.Select(sample => Math.Round(sample.Value, 2)).ToArray();
            }

            // Forward fill takes the value before each gap: 10 from the history for T(5), and 20
            // from T(10) for T(15) and T(20).
            Assert.Equal([10, 20, 20], Fill(new ScalarForwardStepGapFiller()));
            // Linear fill gives T(5) halfway from 10 to 20, which is 15. For T(15) it gives 20 +
            // 20 × 5/15 = 26.67, and for T(20) it gives 20 + 20 × 10/15 = 33.33.
            Assert.Equal([15, 26.67, 33.33], Fill(new ScalarLinearInterpolationGapFiller()));
            // Backward fill takes the next valid value: 20 for T(5), and 40 for T(15) and T(20).
            Assert.Equal([20, 40, 40], Fill(new ScalarBackwardStepGapFiller()));
            Assert.Equal([-1, -1, -1], Fill(new ScalarDefaultValueGapFiller { DefaultValue = -1 }));
        }

        [Fact]
        public async Task ForecastSamplesAreSavedPerForecastReadBackAndTheForecastsListed()
        {
            var a = new ScalarTimeSeries { Name = "a" };
            _ = new TimeSeriesTestStore(a);
            await a.SaveForecastDataSamplesAsync(new ForecastDataSamples<double>(new Forecast(T(0)), [S(60, 1), S(120, 2)]));
            await a.SaveForecastDataSamplesAsync(new ForecastDataSamples<double>(new Forecast(T(60)), [S(120, 3), S(180, 4)]));

            // A forecast is listed when its own time falls in the query interval: T(0) and T(60)
            // for 0 to 60, and only T(60) for 30 to 90.
            Assert.Equal([T(0), T(60)], (await a.GetForecastsAsync(new ForecastIntervalQuery(T(0), T(60)))).Select(forecast => forecast.Time));
            Assert.Equal([T(60)], (await a.GetForecastsAsync(new ForecastIntervalQuery(T(30), T(90)))).Select(forecast => forecast.Time));
            // The query reads the forecast made at T(60), over T(0) to T(150). Only its sample at
            // T(120) falls in that range.
            var read = await a.GetForecastDataSamplesAsync(new TimeSeriesForecastDataIntervalQuery(T(60), T(0), T(150)));
            Assert.Equal(T(60), read.Forecast.Time);
            Assert.Equal([3], Values(read.DataSamples));
            // Forecast samples are kept apart from the series' own samples, so a normal read finds
            // nothing.
            Assert.Empty(a.GetDataSamples(new IntervalTimeSeriesQuery(T(0), T(180))));
        }

        [Fact]
        public void PurgeRemovesTheSamplesOlderThanTheRetentionRange()
        {
            var a = new ScalarTimeSeries { Name = "a" };
            var store = new TimeSeriesTestStore(a);
            DateTime now = DateTimeHelper.UtcNowInSeconds;
            // Times are taken from now so that the one-hour retention below cuts between them.
            a.SaveDataSamples([new DataSample<double>(now.AddHours(-3), 1), new DataSample<double>(now.AddMinutes(-30), 2)]);

            var result = store.Services.GetRequiredService<ITimeSeriesPurgeService>().Purge(
                new PurgeOptions { TimeSeries = { new PurgeTimeSeriesOptions(a) { RetentionRange = TimeSpan.FromHours(1) } } });

            // The sample three hours old is beyond the retention range and removed, a count of
            // one; the one from 30 minutes ago stays.
            Assert.Equal((a, 1), (result.TimeSeries.Single().TimeSeries, result.TimeSeries.Single().Count));
            Assert.Equal([2], Values(a.GetDataSamples(new IntervalTimeSeriesQuery(now.AddDays(-1), now))));
        }

        [Fact]
        public void TheDependencyGraphGivesSourcesTargetsAndTheirLinksAndCyclesAreFound()
        {
            var a = new ScalarTimeSeries { Name = "a", Source = new NoneDataConnectorSource() };
            var c = new ScalarTimeSeries { Name = "c", Source = new NoneDataConnectorSource() };
            // b is computed from a through the aggregation, and its validator reads c, so both a
            // and c are sources of b.
            var aggregation = new ScalarAggregation { Input = { a } };
            var faultValidator = new ScalarFaultValidator { FaultIndicators = { new FaultIndicator(1, c, ValidityResult.Invalid) } };
            var b = new ScalarTimeSeries { Name = "b", ComputeMethod = aggregation, Validators = { faultValidator } };
            var graph = (ITimeSeriesDependencyGraphInternal)new TimeSeriesTestStore(a, b, c).TimeSeriesDependencyGraph;

            Assert.Equal(new HashSet<TimeSeriesBase> { a, c }, graph.GetSources(b).ToHashSet());
            Assert.Equal([b], graph.GetTargets(a));
            Assert.Empty(graph.GetSources(a));
            Assert.Equal(new HashSet<ITimeSeriesObject> { aggregation, faultValidator }, graph.GetPredecessors(b).Select(link => link.Object).ToHashSet());
            // c's single outgoing link goes to b through the fault validator.
            Assert.Equal((c, b, (ITimeSeriesObject)faultValidator), graph.GetSuccessors(c).Select(link => (link.Predecessor, link.Successor, link.Object)).Single());

            var x = new ScalarTimeSeries { Name = "x" };
            var y = new ScalarTimeSeries { Name = "y", ComputeMethod = new ScalarAggregation { Input = { x } } };
            x.ComputeMethod = new ScalarAggregation { Input = { y } };
            var z = new ScalarTimeSeries { Name = "z", Source = new NoneDataConnectorSource(), GapFiller = new ScalarForwardStepGapFiller() };
            // x and y are computed from each other and form the one cycle found; z, which has no
            // compute method, is not part of it.
            var cycle = TimeSeriesDependencyGraph.FindCycles([x, y, z]).Single();
            Assert.Equal(new HashSet<ITimeSeriesBase> { x, y }, cycle.TimeSeries.ToHashSet());
            // Building the graph from series that contain a cycle throws.
            Assert.Throws<InvalidOperationException>(() => TimeSeriesDependencyGraph.Create([x, y, z]));
        }

        [Fact]
        public async Task TheCachingRepositoryOverTheStoreReturnsWhatWasSaved()
        {
            var a = new ScalarTimeSeries { Name = "a" };
            var store = new TimeSeriesTestStore(a);
            var inner = store.Services.GetRequiredService<ITimeSeriesRepositoryManager>().GetRepository(a);
            TimeSeriesDataContainer container = await store.Services.GetRequiredService<ITimeSeriesDataContainerManager>().GetDefaultAsync();
            // The caching repository wraps the store's own repository for a and saves through it,
            // so both can be read back and compared.
            using var caching = new CachingTimeSeriesRepository<double>(store.Services.GetRequiredService<IExecutionApplication>(), inner);

            await caching.SaveDataSamplesAsync(container, [new TimeSeriesDataSamples<double>(a, [S(0, 1), S(10, 2), S(20, 3)])]);
            // The second save replaces the value at T(10) with 20.
            await caching.SaveDataSamplesAsync(container, [new TimeSeriesDataSamples<double>(a, [S(10, 20)])]);

            var interval = new IntervalTimeSeriesQuery(T(0), T(20));
            var cached = (await caching.GetDataSamplesAsync(container, [a], interval)).Single().DataSamples;
            var stored = (await inner.GetDataSamplesAsync(container, [a], interval)).Single().DataSamples;
            Assert.Equal([1, 20, 3], Values(cached));
            // The cached samples carry the same updated times as the stored ones.
            Assert.Equal(stored.Select(sample => sample.UpdatedTime), cached.Select(sample => sample.UpdatedTime));
            var instant = (await caching.GetDataSamplesAsync(container, [a], new InstantTimeSeriesQuery(T(15)))).Single().DataSamples.Single();
            Assert.Equal((T(10), 20d), (instant.Time, instant.Value));
            // The properties read through the cache report T(20), the last saved sample time.
            Assert.Equal(T(20), (await caching.GetPropertiesAsync(container, a)).LastDataSampleTime);
        }
    }
}
