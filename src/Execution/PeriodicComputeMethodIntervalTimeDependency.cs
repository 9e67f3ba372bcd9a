/*
 * Maps compute intervals across one periodic-method dependency, in both directions.
 * GetInputIntervalTime takes an output interval and returns the input range it reads: the periods
 * inside it, widened by the input window. GetOutputIntervalTime takes an input interval and
 * returns the output periods it can affect, using the window in reverse. Both return null when no
 * period falls in range.
 */
namespace FendaVia.Em2s.Execution;

using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.Collections;

internal sealed class PeriodicComputeMethodIntervalTimeDependency
  : IComputeIntervalTimeDependency {
  private readonly PeriodicComputeMethodConfiguration
    computeMethodConfiguration;

  private readonly InputTimeSeriesWindowConfigurationBase
    inputWindowConfiguration;

  private readonly ComputeOptionsBase computeOptions;

  public PeriodicComputeMethodIntervalTimeDependency(
      PeriodicComputeMethodConfiguration computeMethodConfiguration,
      InputTimeSeriesWindowConfigurationBase inputWindowConfiguration,
      ComputeOptionsBase computeOptions) {
    ValidationHelper.IsNotNull(
      computeMethodConfiguration, nameof(computeMethodConfiguration));
    ValidationHelper.IsNotNull(
      inputWindowConfiguration, nameof(inputWindowConfiguration));
    ValidationHelper.IsNotNull(computeOptions, nameof(computeOptions));
    this.computeMethodConfiguration = computeMethodConfiguration;
    this.inputWindowConfiguration = inputWindowConfiguration;
    this.computeOptions = computeOptions;
  }

  #region PeriodicComputeMethodIntervalTime Members

  public FiniteIntervalTime? GetInputIntervalTime(ComputeIntervalTime dependency) {
    ValidationHelper.IsNotNull(dependency, nameof(dependency));

    var timeSequence = computeMethodConfiguration.
      CreatePeriodicSequenceTime(dependency.Start, dependency.End, computeOptions.ComputeLastIncompletePeriods).
      ToArray();

    if (timeSequence.Length == 0) {
      return null;
    }

    // The range runs from the first period minus the before duration to the last period plus the
    // after duration. For example, periods at 01:00 and 02:00 with a 30-minute before window give
    // 00:30 to 02:00.
    var startTime = timeSequence[0].SubtractWithoutExceedMinValue(
      inputWindowConfiguration.BeforeDuration);
    var endTime = timeSequence.Last().AddWithoutExceedMaxValue(
      inputWindowConfiguration.AfterDuration);
    return new FiniteIntervalTime(startTime, endTime);
  }

  public FiniteIntervalTime? GetOutputIntervalTime(ComputeIntervalTime dependency) {
    ValidationHelper.IsNotNull(dependency, nameof(dependency));

    // Before and after are swapped here. An input sample at time t is read by outputs from t minus
    // the after duration to t plus the before duration.
    var startTime = dependency.Start.SubtractWithoutExceedMinValue(
      inputWindowConfiguration.AfterDuration);
    var endTime = dependency.End.AddWithoutExceedMaxValue(
      inputWindowConfiguration.BeforeDuration);

    // If the output series' last compute time is earlier, the start moves back to it, so periods
    // not yet computed since then are covered too.
    if (computeMethodConfiguration.TimeSeries.LastComputeTime.HasValue) {
      if (computeMethodConfiguration.TimeSeries.LastComputeTime.Value < startTime) {
        startTime = computeMethodConfiguration.TimeSeries.LastComputeTime.Value;
      }
    }

    var firstTime = computeMethodConfiguration.GetFirstPeriod(startTime, endTime, computeOptions.ComputeLastIncompletePeriods);

    if (firstTime is null) {
      return null;
    }

    var optionalLastTime =
      computeMethodConfiguration.GetLastPeriod(
      startTime, endTime, computeOptions.ComputeLastIncompletePeriods);

    // The result starts one second before the first period. The ! operator asserts that
    // GetLastPeriod returns a value whenever GetFirstPeriod did for the same range.
    return new FiniteIntervalTime(firstTime.Value.AddSeconds(-1), optionalLastTime!.Value);
  }

  #endregion
}
