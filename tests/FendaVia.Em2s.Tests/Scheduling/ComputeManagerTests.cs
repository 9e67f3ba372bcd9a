/*
 * Tests the compute manager of a started execution application. User-input series feed a sum
 * series, and in the first test the sum feeds a daily periodic aggregate. The first test saves
 * observed samples, computes from the changed inputs, and checks both derived series and the DGML
 * dump. It then computes the sum for a forecast. The second test turns on deferred raw-sample
 * saving and checks that the samples are persisted before the computation that reads them.
 */
using FendaVia.Em2s.ComputeMethods.Aggregation;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Tests.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using Xunit;
using static FendaVia.Em2s.Tests.Scheduling.SchedulingSite;

namespace FendaVia.Em2s.Tests.Scheduling
{
    /// <summary>
    /// The compute manager of a started execution application computing the series that depend on
    /// others.
    /// </summary>
    [Collection(ConfigurationVersionsCollection.Name)]
    public class ComputeManagerTests
    {
        [Fact]
        public void ComputeFromInputsOrForOutputsSavesTheInstantAndPeriodicSeriesOfObservedDataOrOfAForecast()
        {
            var (a, b) = (new ScalarTimeSeries { Name = "a", Source = new UserInputTimeSeriesSource() }, new ScalarTimeSeries { Name = "b", Source = new UserInputTimeSeriesSource() });
            // sum adds a and b sample by sample. daily sums the values of sum over each daily
            // period.
            var sum = new ScalarTimeSeries { Name = "sum", ComputeMethod = new ScalarAggregation { AggregateType = AggregateType.Sum, Input = { a, b } } };
            var daily = new ScalarTimeSeries { Name = "daily", ComputeMethod = new PeriodicAggregationComputeMethod { InputTimeSeries = { sum }, AggregateType = AggregateType.Sum, Period = new DailyRecurringPeriodConfiguration() } };
            // A fresh temporary directory, so the single dump file found after computing can only
            // come from this run.
            string dumps = Directory.CreateTempSubdirectory().FullName;
            using var application = Create(new SchedulingTestModule());
            Start(application, a, b, sum, daily);
            IEntityStore store = application.ExecutionManager.EntityStore;
            // Looks each series up by id in the running application's entity store, so saves and
            // reads go through the entities the application loaded.
            ScalarTimeSeries Loaded(ScalarTimeSeries series) => store.GetEntity<ScalarTimeSeries>(series.Id);
            IComputeManager computeManager = application.ExecutionManager.CurrentContext.ComputeManager;

            // Samples fall on day 1 at 01:00 and 12:00 and on day 2 at 01:00. b's values below are
            // ten times a's, so each sum is eleven times a's value.
            Loaded(a).SaveDataSamples([new(Utc(1, 1), 1), new(Utc(1, 12), 2), new(Utc(2, 1), 4)]);
            Loaded(b).SaveDataSamples([new(Utc(1, 1), 10), new(Utc(1, 12), 20), new(Utc(2, 1), 40)]);
            // The dump directory is set on the current execution section only around this
            // computation. The finally block resets it even if Compute throws, so later
            // computations do not dump.
            ExecutionSection.Current.ComputeManager.DgmlDumpDirectory = dumps;
            try
            {
                // Names a and b as changed from day 1 at midnight to day 2 at 01:00, the time of
                // their last sample, so their dependents sum and daily are recomputed.
                var fromInputs = new InputTimeSeriesComputeOptions { TimeSeries = { new InputTimeSeriesComputeInterval(Loaded(a), Utc(1), Utc(2, 1)), new InputTimeSeriesComputeInterval(Loaded(b), Utc(1), Utc(2, 1)) } };
                Assert.True(computeManager.Compute(fromInputs).IsSucceeded);
            }
            finally
            {
                ExecutionSection.Current.ComputeManager.DgmlDumpDirectory = null;
            }

            // Worked: 1+10=11, 2+20=22 and 4+40=44 at the three sample times.
            Assert.Equal([11, 22, 44], Loaded(sum).GetDataSamples(new IntervalTimeSeriesQuery(Utc(1), Utc(3))).Select(sample => sample.Value));
            // daily at day 1 sums that day's two sums: 11 + 22 = 33. The 44 on day 2 belongs to
            // the next day.
            Assert.Equal(33, Loaded(daily).GetDataSamples(new InstantTimeSeriesQuery(Utc(1))).Single().Value);
            // Exactly one dump file must exist, and it must mention the sum series.
            Assert.Contains("sum", File.ReadAllText(Directory.GetFiles(dumps).Single()));

            // A forecast issued at day 5 midnight, with one sample for each input at day 5 06:00.
            var forecast = new Forecast(Utc(5));
            Loaded(a).SaveForecastDataSamplesAsync(new ForecastDataSamples<double>(forecast, [new(Utc(5, 6), 5)])).Wait();
            Loaded(b).SaveForecastDataSamplesAsync(new ForecastDataSamples<double>(forecast, [new(Utc(5, 6), 50)])).Wait();
            // Requests sum as an output from day 5 to day 6 under that forecast, instead of naming
            // changed inputs.
            var forOutputs = new OutputTimeSeriesComputeOptions(Utc(6)) { StartTime = Utc(5), Forecast = forecast, TimeSeries = { Loaded(sum) } };
            Assert.True(computeManager.Compute(forOutputs).IsSucceeded);

            var computed = Loaded(sum).GetForecastDataSamplesAsync(new TimeSeriesForecastDataIntervalQuery(forecast.Time, Utc(5), Utc(6))).Result;
            // 5 + 50 = 55 gives the single computed forecast sample.
            Assert.Equal([55], computed.DataSamples.Select(sample => sample.Value));
            Stop(application);
        }

        [Fact]
        public void RawSamplesWhoseSavingIsDeferredAreSavedBeforeAComputationReadsThem()
        {
            var fault = new ScalarTimeSeries { Name = "fault", Source = new UserInputTimeSeriesSource() };
            // raw has no data connector and a fault validator referring to the fault series. copy
            // sums raw alone, so its values equal raw's.
            var raw = new ScalarTimeSeries { Name = "raw", Source = new NoneDataConnectorSource(), Validators = { new ScalarFaultValidator { FaultIndicators = { new FaultIndicator(1, fault, ValidityResult.Invalid) } } } };
            var copy = new ScalarTimeSeries { Name = "copy", ComputeMethod = new ScalarAggregation { AggregateType = AggregateType.Sum, Input = { raw } } };
            // This feature flag makes saving of raw samples wait until a computation needs them.
            using var application = Create(new SchedulingTestModule(), new Dictionary<string, string> { ["Em2s:Features:DeferRawSamplesSavingBeforeComputation"] = "true" });
            Start(application, fault, raw, copy);
            IEntityStore store = application.ExecutionManager.EntityStore;
            double[] Values(ScalarTimeSeries series) => store.GetEntity<ScalarTimeSeries>(series.Id).GetDataSamples(new IntervalTimeSeriesQuery(Utc(1), Utc(2))).Select(sample => sample.Value).ToArray();

            // Saved through the source, not the series. With the flag on, the samples are not yet
            // readable from raw.
            store.GetEntity<ScalarTimeSeries>(raw.Id).Source.SaveDataSamples([new DataSample<double>(Utc(1, 1), 3), new DataSample<double>(Utc(1, 2), 4)]);
            Assert.Empty(Values(raw));

            var options = new InputTimeSeriesComputeOptions { TimeSeries = { new InputTimeSeriesComputeInterval(store.GetEntity<ScalarTimeSeries>(raw.Id), Utc(1), Utc(2)) } };
            Assert.True(application.ExecutionManager.CurrentContext.ComputeManager.Compute(options).IsSucceeded);
            // raw's now-saved 3 and 4, followed by copy's identical 3 and 4.
            Assert.Equal([3, 4, 3, 4], Values(raw).Concat(Values(copy)));
            Stop(application);
        }
    }
}
