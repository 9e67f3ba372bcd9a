/*
 * Turns OutputTimeSeriesComputeOptions into a ComputationGraph. Each requested output series gets
 * a compute interval, which is trimmed to period boundaries when the method is periodic, and that
 * interval is registered with the shared ComputationGraphBuilder. The strategy then recurses into
 * every predecessor that has a compute method, stretching the interval by that input's window. An
 * input-to-output edge is added only when the recursive call actually registered an interval for
 * the input. An instance serves a single BuildGraph call, and Build runs only after every output
 * series has been walked.
 */
namespace FendaVia.Em2s.Execution;

using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.Observability;
using FendaVia.Em2s.Traces;

internal sealed class OutputTimeSeriesComputeStrategy {
  private readonly ITimeSeriesDependencyGraphInternal timeSeriesDependencyGraph;
  private readonly OutputTimeSeriesComputeOptions computeOptions;
  private readonly ComputationGraphBuilder graphBuilder;
  private readonly IList<OutputTimeSeriesComputeInterval> timeSeries;

  private OutputTimeSeriesComputeStrategy(
      ComputationGraphBuilderOptions options,
      ComputeManagerInstrumentation metrics,
      TimeSeriesActivitySourcePublisher timeSeriesActivitySourcePublisher) {
    ValidationHelper.IsNotNull(options, nameof(options));
    ValidationHelper.IsNotNull(metrics, nameof(metrics));

    // The cast holds when the options come from OutputTimeSeriesComputeOptions.BuildGraph, which
    // passes itself in. Any other options type throws here.
    computeOptions = (OutputTimeSeriesComputeOptions)options.ComputeOptions;
    timeSeriesDependencyGraph = options.TimeSeriesDependencyGraph;
    graphBuilder = new ComputationGraphBuilder(options, metrics, timeSeriesActivitySourcePublisher);
    timeSeries = new List<OutputTimeSeriesComputeInterval>();
    // Every output series shares the StartTime and EndTime set on the options.
    foreach (var ts in computeOptions.TimeSeries) {
      timeSeries.Add(new OutputTimeSeriesComputeInterval(
        ts,
        computeOptions.StartTime,
        computeOptions.EndTime));
    }
  }

  public static ComputationGraph BuildGraph(
      ComputationGraphBuilderOptions options,
      ComputeManagerInstrumentation metrics,
      TimeSeriesActivitySourcePublisher timeSeriesActivitySourcePublisher) {
    ValidationHelper.IsNotNull(options, nameof(options));
    ValidationHelper.IsNotNull(metrics, nameof(metrics));
    var strategy = new OutputTimeSeriesComputeStrategy(options, metrics, timeSeriesActivitySourcePublisher);
    return strategy.BuildGraph();
  }

  private ComputationGraph BuildGraph() {
    foreach (var intervalTime in timeSeries) {
      AddPreviousTimeSeriesDependencies(
        intervalTime.TimeSeries,
        intervalTime.StartTime,
        intervalTime.EndTime);
    }
    return graphBuilder.Build();
  }

  /// <summary>
  /// The method returns false when nothing is to be computed for this series, for example when its
  /// start already lies after endTime. On false the caller adds no dependency edge.
  /// </summary>
  private bool AddPreviousTimeSeriesDependencies(TimeSeriesBase timeSeries, DateTime? startTime, DateTime endTime) {
    var startTimeToCompute = GetStartTimeToCompute(timeSeries, startTime);
    var computeStartTime = startTimeToCompute;

    var computeMethodConfigurationLocal = timeSeries.Configuration.ComputeMethod;

    if (computeStartTime > endTime) return false;

    // For a periodic method, the range is narrowed to the first and last periods that
    // GetFirstPeriod and GetLastPeriod find within it. If there is no first period, nothing is
    // computed. If there is no last period, the range shrinks to the first period alone.
    if( computeMethodConfigurationLocal is PeriodicComputeMethodConfiguration periodicComputeMethodConfiguration) {
      var computeMethodComputeStartTimeNullable = periodicComputeMethodConfiguration.GetFirstPeriod(
        computeStartTime,
        endTime,
        computeOptions.ComputeLastIncompletePeriods);
      if( computeMethodComputeStartTimeNullable is not null) {
        computeStartTime = computeMethodComputeStartTimeNullable.Value;
      }
      else {
        return false;
      }
      if (computeStartTime > endTime) return false;

      var computeMethodComputeEndTimeNullable = periodicComputeMethodConfiguration.GetLastPeriod(
        computeStartTime,
        endTime,
        computeOptions.ComputeLastIncompletePeriods);
      if (computeMethodComputeEndTimeNullable is null) {
        endTime = computeStartTime;
      } else {
        endTime = computeMethodComputeEndTimeNullable.Value;
      }
    }

    // Add compute interval itself
    graphBuilder.AddComputeInterval(
      timeSeries, new ComputeIntervalTime(new FiniteIntervalTime(computeStartTime, endTime)));

    // Add recursively input time series to compute
    var validPredecessor = from tsd in timeSeriesDependencyGraph.GetPredecessors(timeSeries)
                           select tsd.Predecessor into ts
                           where ts.ComputeMethodInternal is not null
                           select ts;

    foreach (var inputTimeSeries in validPredecessor) {
      // Calculer startTime et endTime
      var inputInputWindow = computeMethodConfigurationLocal!.GetInputWindow(inputTimeSeries);

      // The input range is the output range stretched by the input window. For example, outputs
      // from 01:00 to 03:00 with a one-hour before window ask the input for 00:00 to 03:00.
      var inputStartTime = computeStartTime.SubtractWithoutExceedMinValue(inputInputWindow.BeforeDuration);
      var inputEndTime = endTime.AddWithoutExceedMaxValue(inputInputWindow.AfterDuration);
      // A periodic input window that leaves out the sample at its start begins one second later
      // instead.
      if (computeMethodConfigurationLocal is PeriodicComputeMethodConfiguration && !inputInputWindow.IncludeBeginningDataSample) {
        inputStartTime = inputStartTime.AddSeconds(1);
      }

      if (AddPreviousTimeSeriesDependencies(inputTimeSeries, inputStartTime, inputEndTime)) {
        graphBuilder.AddComputeDependency(inputTimeSeries, timeSeries);
      }
    }

    return true;
  }
  /// <summary>
  /// Picks where computing starts. When a start is given and the series has data, ForceRecomputing
  /// (true only when the options' StartTime is set) takes the earlier of the two; for example, a
  /// last compute at 10:00 and a start of 12:00 give 10:00. With no stored data, the earlier of
  /// FirstComputeTime and the start is used. With no start at all, computing resumes from
  /// LastComputeTime or falls back to FirstComputeTime. Predecessors always receive a start, but
  /// when the options have no StartTime an input that has data still resumes from its
  /// LastComputeTime.
  /// </summary>
  DateTime GetStartTimeToCompute(TimeSeriesBase timeSeries, DateTime? startTime) {
    if (startTime.HasValue) {
      if (timeSeries.LastComputeTime.HasValue) {
        if (computeOptions.ForceRecomputing) {
          if (timeSeries.LastComputeTime.Value < startTime.Value) {
            return timeSeries.LastComputeTime.Value;
          } else {
            return startTime.Value;
          }
        } else {
          return timeSeries.LastComputeTime.Value;
        }
      } else {
        if (computeOptions.FirstComputeTime < startTime.Value) {
          return computeOptions.FirstComputeTime;
        } else {
          return startTime.Value;
        }
      }
    } else {
      if (timeSeries.LastComputeTime.HasValue) {
        return timeSeries.LastComputeTime.Value;
      } else {
        return computeOptions.FirstComputeTime;
      }
    }
  }
}
