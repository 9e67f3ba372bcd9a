namespace FendaVia.Em2s.Execution;

using FendaVia.Em2s.TimeSeries;

/// <summary>
/// Output time series to compute.
/// </summary>
internal sealed class OutputTimeSeriesComputeInterval {
  /// <summary>
  /// Pairs one output series with the range to compute; a null start means resume from the last
  /// computed time, or from the first value if none.
  /// </summary>
  private readonly TimeSeriesBase timeSeries;
  private readonly IntervalTime interval;

  /// <summary>
  /// Initialize a new instance of <see cref="OutputTimeSeriesComputeInterval"/>
  /// </summary>
  /// <param name="timeSeries">Output time series to compute.</param>
  /// <param name="startTime">Time of the first computing or <c>null</c> to compute next values after last time series computing if exists, else first time series value.</param>
  /// <param name="endTime">Time of the last computing.</param>
  public OutputTimeSeriesComputeInterval(
    TimeSeriesBase timeSeries,
    DateTime? startTime,
    DateTime endTime) {
    ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
    // Both bounds must be UTC with whole seconds, matching the second-based arithmetic used when
    // stepping windows.
    ValidationHelper.IsUtcDateTime(startTime, nameof(startTime));
    ValidationHelper.HasNoMillisecond(startTime, nameof(startTime));
    ValidationHelper.IsUtcDateTime(endTime, nameof(endTime));
    ValidationHelper.HasNoMillisecond(endTime, nameof(endTime));

    this.timeSeries = timeSeries;
    interval = new IntervalTime(
      startTime,
      endTime);
  }

  /// <summary>
  /// Gets output time series to compute.
  /// </summary>
  public TimeSeriesBase TimeSeries { get { return timeSeries; } }

  /// <summary>
  /// Gets output time series first time to compute.
  /// </summary>
  public DateTime? StartTime {
    // Null here means the start is resolved later from the series state, not that the range is
    // empty.
    get { return IntervalTime.Start; }
  }

  /// <summary>
  /// Gets output time series last time to compute.
  /// </summary>
  public DateTime EndTime {
    // The constructor always supplies an end, so this Value never throws.
    get { return IntervalTime.End.Value; }
  }

  internal IntervalTime IntervalTime { get { return interval; } }

  /// <summary>
  /// Returns interval name in string format.
  /// </summary>
  /// <returns>Interval name in string format.</returns>
  public override string ToString() {
    return StringHelper.FormatCurrentCulture(
      "{0}: {1} => {2} (Id: {3}, Mnemonic: {4})",
      TimeSeries.Name,
      StringHelper.ToString(StartTime),
      EndTime,
      TimeSeries.Id,
      TimeSeries.Mnemonic);
  }
}
