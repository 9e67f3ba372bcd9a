/*
 * Lets compute methods run against the in-memory store without the compute nodes. The constructor
 * fills a service collection and builds the provider once. Load builds the dependency graph and
 * initializes each series with this site as its service provider. Compute rebuilds the inputs list
 * and runs the method per period or per synchronized input time, returning results unsaved. Load
 * must come before Compute, because Compute reads the graph that Load sets, and series read their
 * inputs through the Inputs property that Compute fills.
 */
using System.Collections.ObjectModel;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FeatureManagement;

namespace FendaVia.Em2s.Tests.ComputeMethods
{
    /// <summary>
    /// The part of an execution application that the compute path uses: its services (the time-series
    /// manager over the in-memory store, the feature manager, the time service, the computation
    /// options), the loading of series (service provider, dependency graph, initialization) and the
    /// compute of a series as the compute nodes do it, without saving the result.
    /// </summary>
    internal sealed class ComputeSite : IExecutionApplication, IEntityStoreServiceRegistration, IInputsTimeSeries
    {
        /// <summary>
        /// Registrations collect here, including those made through RegisterEntityStoreService, but
        /// only those made before the provider is built take effect.
        /// </summary>
        private readonly ServiceCollection services = new();
        private readonly ServiceProvider provider;
        private TimeSeriesDependencyGraph graph;
        /// <summary>
        /// Replaced on each Compute call and exposed as IInputsTimeSeries.Inputs; it is null until
        /// the first call.
        /// </summary>
        private ReadOnlyCollection<IInputTimeSeries> inputs;

        public ComputeSite(TimeZoneInfo timeZone, bool integralInSeconds = false)
        {
            this.AddTimeSeriesManager();
            // Anything that resolves the execution application gets this site, whose unsupported
            // members throw.
            services.AddSingleton<IExecutionApplication>(this);
            services.AddSingleton<ITimeService>(new TimeService(timeZone));
            // An empty configuration for the feature manager, so no feature flags are set.
            services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
            services.AddFeatureManagement();
            services.Configure<ComputationOptions>(options => options.IntegralComputationInSeconds = integralInSeconds);
            // Built once, so services added after this point are not seen by the provider.
            provider = services.BuildServiceProvider();
        }

        public static DateTime Utc(int year, int month, int day, int hour = 0, int minute = 0) =>
            new(year, month, day, hour, minute, 0, DateTimeKind.Utc);

        /// <summary>Loads the entities as the entity store does.</summary>
        public void Load(params EntityBase[] entities)
        {
            // The graph comes only from this call's entities, so a series and its inputs must be
            // loaded in the same call.
            graph = TimeSeriesDependencyGraph.Create(entities);
            foreach (var series in entities.OfType<TimeSeriesBase>())
            {
                series.SetServiceProvider(this);
                series.Initialize(graph.GetSources(series));
            }
        }

        /// <summary>The values of samples, missing ones as NaN.</summary>
        public static double[] Values(IEnumerable<DataSample<double>> samples) => samples.Select(sample => sample.IsMissing ? double.NaN : sample.Value).ToArray();

        public static void Save(ScalarTimeSeries series, params DataSample<double>[] samples) => series.SaveDataSamples(samples);

        /// <summary>Computes a series over an interval as the periodic or the instant compute node does.</summary>
        public DataSample<double>[] Compute(ScalarTimeSeries series, DateTime start, DateTime end)
        {
            var method = series.ComputeMethodInternal;
            // Each predecessor pairs an input series with the object that uses it, and the inputs
            // list is rebuilt from them so this call reads only this series' inputs.
            var dependencies = graph.GetPredecessors(series);
            inputs = dependencies.Select(dependency => (IInputTimeSeries)new Input(dependency)).ToList().AsReadOnly();
            var context = new DummyComputeContext(this);
            var results = new List<DataSample>();
            if (series.Configuration.ComputeMethod is PeriodicComputeMethodConfiguration configuration)
            {
                // There is one result per period time between start and end; inputs are queried
                // for that time alone and reach the series through this site's Inputs.
                foreach (var time in configuration.CreatePeriodicSequenceTime(start, end, false))
                {
                    var inputDataSamples = series.GetInputDataSamples(new InputsTimeSeriesQuery(time, time), this, method);
                    results.Add(method.ComputeInternal(inputDataSamples, time, context));
                }
            }
            else
            {
                // Instant compute reads all inputs once over the interval, turns those used by the
                // compute method itself into forward-step series, and synchronizes them into one
                // row per time.
                var all = series.GetInputDataSamples(new InputsTimeSeriesQuery(start, end), this, method);
                var steps = dependencies.Where(dependency => dependency.Object == method)
                                        .Select(dependency => new DataSampleStepType(dependency.Predecessor, all.Get(dependency.Predecessor), TimeSeriesStepType.ForwardStep))
                                        .ToArray();
                foreach (var row in steps.SynchronizeSeries(start, end))
                {
                    var step = new Dictionary<TimeSeriesBase, IReadOnlyList<DataSample>>();
                    foreach (ITimeSeriesDataSample input in row.TimeSeriesDataSample)
                    {
                        var window = (InstantComputeMethodConfigurationInputWindow)series.Configuration.ComputeMethod.GetInputWindow(input.TimeSeries);
                        // The window bounds are clamped to DateTime's range instead of overflowing
                        // at its ends.
                        var from = row.Time.SubtractWithoutExceedMinValue(window.GetBeforeDuration(row.Time));
                        var to = row.Time.AddWithoutExceedMaxValue(window.GetAfterDuration(row.Time));
                        // A zero-width window passes only the row's own sample, while a wider one
                        // takes the stored samples from 'from' up to 'to'. If a series appears
                        // twice in a row, TryAdd keeps the first entry.
                        step.TryAdd(input.TimeSeries, from == to
                            ? new[] { input.DataSample }
                            : all.GetAfter(input.TimeSeries, from).TakeWhile(sample => sample.Time <= to).ToArray());
                    }

                    results.Add(method.ComputeInternal(new TimeSeriesInputsDataSamples(step), row.Time, context));
                }
            }

            // Null results are dropped, so only samples that were produced are returned.
            return results.Where(sample => sample is not null).Cast<DataSample<double>>().ToArray();
        }

        public object TryGetService(Type serviceType) => provider.GetService(serviceType);

        public void RegisterEntityStoreService(Type contractType, Type implementationType) => services.AddSingleton(contractType, implementationType);

        public void RegisterEntityStoreService(Type contractType, object instance) => services.AddSingleton(contractType, instance);

        ReadOnlyCollection<IInputTimeSeries> IInputsTimeSeries.Inputs => inputs;

        /// <summary>
        /// These members throw NotSupportedException, so a test that touches any of them fails.
        /// </summary>
        public ReadOnlyCollection<ApplicationModuleInfo> Modules => throw new NotSupportedException();

        public IConfigurationVersionManager ConfigurationVersionManager => throw new NotSupportedException();

        public IExecutionRepositoriesFactory RepositoriesFactory => throw new NotSupportedException();

        public IExecutionManager ExecutionManager => throw new NotSupportedException();

        public ISimulationManager SimulationManager => throw new NotSupportedException();

        public SiteApplication Site => throw new NotSupportedException();

        public Version Version => throw new NotSupportedException();

        public IModelMetadata Model => throw new NotSupportedException();

        /// <summary>An input read from the store as the compute cache reads it.</summary>
        private sealed class Input(TimeSeriesDependency dependency) : IInputTimeSeries, IInputTimeSeriesRepository
        {
            /// <summary>
            /// The input is its own repository, so every read goes to GetDataSamples.
            /// </summary>
            public IInputTimeSeriesRepository Repository => this;

            public TimeSeriesBase TimeSeries => dependency.Predecessor;

            public ITimeSeriesObject Object => dependency.Object;

            public IReadOnlyList<DataSample> GetDataSamples(IntervalInputTimeSeriesQuery query)
            {
                var stored = TimeSeries.GetDataSamplesInternal(new IntervalTimeSeriesQuery(DateTimeHelper.UtcMinValueInSeconds, DateTimeHelper.UtcMaxValueInSeconds));
                // With samples at 0h, 3h and 20h and a query from 1h to 2h with both flags set,
                // the before part gives 0h, the interval gives none and the after part gives 3h,
                // so the result is [0h, 3h]. A query from 3h to 3h finds 3h in all three parts,
                // and DistinctBy keeps one copy.
                var before = query.IncludeBeginningDataSample ? stored.Where(sample => sample.Time <= query.StartTime).TakeLast(1) : [];
                var after = query.IncludeEndingDataSample ? stored.Where(sample => sample.Time >= query.EndTime).Take(1) : [];
                return before.Concat(stored.Where(sample => sample.Time >= query.StartTime && sample.Time <= query.EndTime))
                             .Concat(after).DistinctBy(sample => sample.Time).OrderBy(sample => sample.Time).ToArray();
            }
        }
    }
}
