/*
 * Computes a periodic output series. For each time in the configuration's periodic sequence over
 * the interval, it loads the inputs for that single time, calls the compute method, and keeps the
 * non-null results. Deletion is passed straight to the series. The constructor requires a periodic
 * configuration and caches it, already cast, for OnCompute.
 */
namespace FendaVia.Em2s.Execution;

using FendaVia.Em2s.TimeSeries;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using Lordetro.Em2s.Application.Observability;
using FendaVia.Em2s.Traces;
using Contract = System.Diagnostics.Contracts.ContractReboot;

internal sealed class PeriodicTimeSeriesComputeNode : TimeSeriesComputeNode {
  private readonly PeriodicComputeMethodConfiguration configuration;

  public PeriodicTimeSeriesComputeNode(
      TimeSeriesBase timeSeries,
      IReadOnlyList<TimeSeriesComputeNode> previousNodes,
      IReadOnlyList<TimeSeriesDependency> inputDependencies,
      IReadOnlyList<FiniteIntervalTime> intervalsTime,
      ComputationGraphBuilderOptions options,
      ComputeManagerInstrumentation metrics,
      TimeSeriesActivitySourcePublisher timeSeriesActivitySourcePublisher,
      Activity? parentActivity = null) : base(
    timeSeries, previousNodes, inputDependencies, intervalsTime, options, metrics, timeSeriesActivitySourcePublisher, parentActivity) {
    ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
    ValidationHelper.IsNotNull(timeSeries.ComputeMethodInternal, nameof(timeSeries.ComputeMethodInternal));
    // This check is what makes the cast to PeriodicComputeMethodConfiguration in the constructor
    // valid.
    Contract.Requires<ArgumentException>(
        timeSeries.Configuration.ComputeMethod is PeriodicComputeMethodConfiguration);
    ValidationHelper.IsNotNull(options, nameof(options));

    configuration = (PeriodicComputeMethodConfiguration)
        this.TimeSeries.Configuration.ComputeMethod;
  }
  #region TimeSeriesComputeNode Members

  protected override DeletedTimeSeriesDataSamplesResult OnDelete(
      DataSamplesDeletionCriteria criteria) {
    return TimeSeries.DeleteDataSamples(criteria);
  }

  protected override IReadOnlyList<DataSample> OnCompute(
      FiniteIntervalTime interval,
      ComputeManagerContext context) {
    ValidationHelper.IsNotNull(interval, nameof(interval));
    ValidationHelper.IsNotNull(context, nameof(context));

    var ret = new List<DataSample>();
    // Whether a trailing incomplete period is produced follows the run's
    // ComputeLastIncompletePeriods option. The same flag is passed into each query below.
    foreach (var time in configuration.CreatePeriodicSequenceTime(
        interval.Start,
        interval.End,
        context.Options.ComputeLastIncompletePeriods)) {
      // The query covers only one instant. Inputs are therefore loaded once per period, so N
      // periods mean N loads, unlike the instant node, which loads the whole interval once.
      var q = new InputsTimeSeriesQuery(time, time) {
        IncludeIncompleteLastPeriodIfNotConfigured =
            context.Options.ComputeLastIncompletePeriods
      };
      var inputDataSamples = TimeSeries.GetInputDataSamples(q, this, TimeSeries.ComputeMethodInternal);

      var computed = TimeSeries.ComputeMethodInternal.ComputeInternal(
          inputDataSamples, time, new DummyComputeContext(context.ExecutionContext.Application));
      // A null result means no sample is produced for that period.
      if (computed is not null) {
        ret.Add(computed);
      }
    }
    return ret;
  }

  #endregion
}
