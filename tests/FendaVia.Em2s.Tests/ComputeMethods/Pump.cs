using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Tests.ComputeMethods
{
    /// <summary>
    /// An attached entity whose series are computed by its own coded methods: the flow doubled at
    /// each flow sample, and the maximum of the flow over each hour, stamped at its end.
    /// </summary>
    internal sealed class Pump : AttachedEntityMapping
    {
        public Pump()
        {
            Doubled = new ScalarTimeSeries(ComputeDoubled);
            HourlyMaximum = new ScalarTimeSeries(ComputeHourlyMaximum, configuration => configuration.SetupPeriod(TimeSpan.FromHours(1)));
        }

        public override Guid? AttachedEntityId => Id;

        public ScalarTimeSeries Flow { get; } = new();

        public ScalarTimeSeries Doubled { get; }

        public ScalarTimeSeries HourlyMaximum { get; }

        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesDependencies dependencies)
        {
            dependencies.Register(Doubled, Flow);
            dependencies.Register(HourlyMaximum, Flow);
        }

        private DataSample<double> ComputeDoubled(TimeSeriesInputsDataSamples inputs, DateTime time, IInstantComputeContext context) =>
            new(time, 2 * inputs.Get(Flow, time).Value);

        private DataSample<double> ComputeHourlyMaximum(TimeSeriesInputsDataSamples inputs, DateTime time, IPeriodicComputeContext context) =>
            new(time, inputs.Get(Flow).Max(sample => sample.Value));
    }
}
