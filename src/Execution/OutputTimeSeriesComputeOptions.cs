namespace FendaVia.Em2s.Execution;

using FendaVia.Em2s.Collections;
using System.Diagnostics.Contracts;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.Observability;
using FendaVia.Em2s.Traces;
using Contract = System.Diagnostics.Contracts.ContractReboot;

/// <summary>
/// Class defines a way to compute output time series.
/// </summary>
public sealed class OutputTimeSeriesComputeOptions : ComputeOptionsBase {
  #region Fields

  private readonly DateTime endTime;
  private readonly NonNullItemCollection<TimeSeriesBase> timeSeries;
  private DateTime? startTime;
  private DateTime firstComputeTime;

  #endregion

  #region Constructor

  /// <summary>
  /// Initializes a new instance of <see cref="OutputTimeSeriesComputeOptions"/>.
  /// </summary>
  /// <param name="endTime">End time of computing.</param>
  /// <exception cref="System.ArgumentOutOfRangeException">
  /// 	<para>
  /// 		<paramref name="endTime"/> is incorrect. Only UTC format with seconds is allowed.
  /// 	</para>
  /// </exception>
  public OutputTimeSeriesComputeOptions(DateTime endTime) {
    ValidationHelper.IsUtcDateTime(endTime, nameof(endTime));
    ValidationHelper.HasNoMillisecond(endTime, nameof(endTime));

    // Without stored data and without an explicit start, computing begins at the earliest
    // representable whole-second UTC time.
    firstComputeTime = DateTimeHelper.UtcMinValueInSeconds;
    // INIT
    this.endTime = endTime;
    // The collection checks object state before any change, so the series list freezes together
    // with the other options.
    this.timeSeries = new OutputTimeSeriesComputeIntervalCollection(this);
  }

  #endregion

  #region Properties

  /// <summary>
  /// Gets end time to compute.
  /// </summary>
  public DateTime EndTime { get { return endTime; } }

  /// <summary>
  /// Gets or sets start time to compute.
  /// <para>
  /// Default value is <c>null</c> to compute next values after last time series computing if exists, else first time series value.
  /// </para>
  /// </summary>
  /// <exception cref="System.ArgumentOutOfRangeException">
  /// 	<para>
  /// 		<paramref name="value"/> is incorrect. Only UTC format with seconds is allowed.
  /// 	</para>
  /// 	<para>
  /// 		Or <paramref name="value"/> is greater than <see cref="EndTime"/>.
  /// 	</para>
  /// </exception>
  /// <exception cref="System.InvalidOperationException">
  ///   <para>
  ///     A property or method was called when the undelying object was in an invalid state.
  ///   </para>
  /// </exception>
  public DateTime? StartTime {
    get { return startTime; }
    set {
      ValidationHelper.IsUtcDateTime(value, nameof(value));
      ValidationHelper.HasNoMillisecond(value, nameof(value));
      // A null start is always allowed; a given start must not pass the end, so the range is never
      // inverted.
      Contract.Requires<ArgumentOutOfRangeException>(
        value == null || value.Value <= EndTime);
      // Validation runs before the state check, so a bad value reports its range error even on a
      // frozen object.
      CheckObjectState();

      startTime = value;
    }
  }

  /// <summary>
  /// Gets output time series computing intervals.
  /// <para>
  /// Add or remove time series from the list to change gathering process.
  /// </para>
  /// <para>
  /// If time series is added after the first save, <see cref="FirstComputeTime"/> acts the first value time.
  /// </para>
  /// </summary>
  public NonNullItemCollection<TimeSeriesBase> TimeSeries { get { return timeSeries; } }

  /// <summary>
  /// Gets or sets start time to use with no stored time series (no last computing time).
  /// <para>
  /// Default value is <see cref="DateTime.MinValue"/>.
  /// </para>
  /// </summary>
  /// <exception cref="System.ArgumentOutOfRangeException">
  /// 	<para>
  /// 		<paramref name="value"/> is incorrect. Only UTC format is allowed.
  /// 	</para>
  /// </exception>
  /// <exception cref="System.InvalidOperationException">
  ///   <para>
  ///     A property or method was called when the undelying object was in an invalid state.
  ///   </para>
  /// </exception>
  /// <seealso cref="DateTimeHelper.UtcMinValueInSeconds"/>
  public DateTime FirstComputeTime {
    get { return firstComputeTime; }

    set {
      ValidationHelper.IsUtcDateTime(value, nameof(value));
      ValidationHelper.HasNoMillisecond(value, nameof(value));
      CheckObjectState();

      firstComputeTime = value;
    }
  }

  /// <summary>
  /// An explicit start means recompute from there even where data already exists; with no start,
  /// only new values after the last compute are produced.
  /// </summary>
  internal bool ForceRecomputing {
    get {
      // If StartTime is not specified we do not force the recompting for time series with existing data
      if (StartTime is not null) return true;
      return false;
    }
  }

  #endregion

  #region Internal Members

  internal override ComputationGraph BuildGraph(
      ITimeSeriesDependencyGraphInternal timeSeriesGraph,
      ComputeManagerInstrumentation metrics,
      TimeSeriesActivitySourcePublisher timeSeriesActivitySourcePublisher) {
    ValidationHelper.IsNotNull(timeSeriesGraph, nameof(timeSeriesGraph));

    var options = new ComputationGraphBuilderOptions(this, timeSeriesGraph);
    return OutputTimeSeriesComputeStrategy.BuildGraph(options, metrics, timeSeriesActivitySourcePublisher);
  }

  #endregion

  #region Private and protected Members 

  /// <summary>
  /// Makes every insert, replace, clear and remove pass the owner's state check, so the list cannot
  /// change once the owner forbids edits.
  /// </summary>
  private sealed class OutputTimeSeriesComputeIntervalCollection
    : NonNullItemCollection<TimeSeriesBase> {
    private readonly OutputTimeSeriesComputeOptions
      outputTimeSeriesComputeOptions;

    public OutputTimeSeriesComputeIntervalCollection(
        OutputTimeSeriesComputeOptions outputTimeSeriesComputeOptions) {
      ValidationHelper.IsNotNull(
        outputTimeSeriesComputeOptions, nameof(outputTimeSeriesComputeOptions));
      this.outputTimeSeriesComputeOptions = outputTimeSeriesComputeOptions;
    }

    #region Collection<TimeSeriesBase> Members

    protected override void InsertItem(int index, TimeSeriesBase item) {
      outputTimeSeriesComputeOptions.CheckObjectState();
      base.InsertItem(index, item);
    }

    protected override void SetItem(int index, TimeSeriesBase item) {
      outputTimeSeriesComputeOptions.CheckObjectState();
      base.SetItem(index, item);
    }

    protected override void ClearItems() {
      outputTimeSeriesComputeOptions.CheckObjectState();
      base.ClearItems();
    }

    protected override void RemoveItem(int index) {
      outputTimeSeriesComputeOptions.CheckObjectState();
      base.RemoveItem(index);
    }

    #endregion
  }

  #endregion
}
