/*
 * Computes an instant-method output series over one interval. The input samples for the whole
 * interval are loaded once. The node then walks the time points produced by SynchronizeSeries over
 * the compute method's input series. At each point it gathers what every input contributes inside
 * its configured before/after window and calls the compute method. Null results are dropped, so
 * the returned list can be shorter than the number of time points. Deletion is passed straight to
 * the series.
 */
namespace FendaVia.Em2s.Execution;

using System.Diagnostics.Contracts;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.Observability;
using FendaVia.Em2s.Traces;
using System.Diagnostics;
using Contract = System.Diagnostics.Contracts.ContractReboot;

internal sealed class InstantTimeSeriesComputeNode : TimeSeriesComputeNode {
  public InstantTimeSeriesComputeNode(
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
    // Only series whose compute method configuration is the instant kind are accepted; OnCompute
    // reads input windows from that configuration.
    Contract.Requires<ArgumentException>(
        timeSeries.Configuration.ComputeMethod is InstantComputeMethodConfiguration);
    ValidationHelper.IsNotNull(options, nameof(options));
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

    // The query spans the whole interval, so the samples are loaded once and then shared by every
    // time point below. Whether an incomplete last period is included follows the run's
    // ComputeLastIncompletePeriods option.
    var q = new InputsTimeSeriesQuery(interval.Start, interval.End) {
      IncludeIncompleteLastPeriodIfNotConfigured =
          context.Options.ComputeLastIncompletePeriods
    };
    var inputDataSamples = TimeSeries.GetInputDataSamples(q, this, TimeSeries.ComputeMethodInternal);

    // Calculer la série résultante
    var timed =
      GetInputTimeSeriesOfTheComputeMethod(inputDataSamples).
      SynchronizeSeries(interval.Start, interval.End).ToArray();

    var ret = new List<DataSample>();
    foreach (var sds in timed) {
      // A new map is built for each time point, keyed by input series. If one input series appears
      // twice at the same time, the ContainsKey checks keep only its first entry.
      var list = new Dictionary<TimeSeriesBase, IReadOnlyList<DataSample>>();
      foreach (ITimeSeriesDataSample tsds in sds.TimeSeriesDataSample) {
        var config = (InstantComputeMethodConfigurationInputWindow)
            TimeSeries.Configuration.ComputeMethod.
            GetInputWindow(tsds.TimeSeries);
        // Window durations are asked for with the current time point, so they are read again on
        // every pass. For example, a 10-minute before window and a zero after window at 12:00 give
        // the range 11:50 to 12:00.
        var durationBefore = config.GetBeforeDuration(sds.Time);
        var durationAfter = config.GetAfterDuration(sds.Time);
        var startTime = sds.Time.SubtractWithoutExceedMinValue(
            durationBefore);
        var endTime = sds.Time.AddWithoutExceedMaxValue(
            durationAfter);
        // With a zero-width window, only the synchronized sample itself is passed on, and the
        // loaded inputs are not searched.
        if (startTime == endTime) {
          if (!list.ContainsKey(tsds.TimeSeries)) {
            list.Add(tsds.TimeSeries, new DataSample[] { tsds.DataSample });
          }
        } else {
          var res = inputDataSamples.GetAfter(
              tsds.TimeSeries,
              startTime);
          // TakeWhile stops at the first sample later than endTime, so the samples are only read
          // up to the window's end.
          res = res.TakeWhile(ds => ds.Time <= endTime);
          if (!list.ContainsKey(tsds.TimeSeries)) {
            list.Add(tsds.TimeSeries, res.ToArray());
          }
        }
      }
      var q2 = new TimeSeriesInputsDataSamples(list);
      // Each time point gets a fresh DummyComputeContext built from the run's application, not the
      // full compute manager context.
      var computed = TimeSeries.ComputeMethodInternal.ComputeInternal(
          q2, sds.Time, new DummyComputeContext(context.ExecutionContext.Application));
      if (computed is not null) {
        ret.Add(computed);
      }
    }
    return ret;
  }

  #endregion

  #region Private Members

  /// <summary>
  /// Only dependencies whose Object is this series' compute method are kept. Each one pairs the
  /// predecessor series with its loaded samples as a forward step, and these pairs are what
  /// OnCompute synchronizes.
  /// </summary>
  private DataSampleStepType[] GetInputTimeSeriesOfTheComputeMethod(
    TimeSeriesInputsDataSamples inputDataSamples) {
    return ( from inputDependency in InputDependencies
             where inputDependency.Object == TimeSeries.ComputeMethodInternal
             select new DataSampleStepType(
                   inputDependency.Predecessor,
                   inputDataSamples.Get(inputDependency.Predecessor),
                   TimeSeriesStepType.ForwardStep)).ToArray();
  }

  #endregion
}
