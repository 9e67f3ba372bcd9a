/*
 * Pairs a computed time series with the intervals computed for it and exposes both as read-only
 * results. Only the time series is null-checked by the constructor.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// Gets the computation results associated to a timeseries.
/// </summary>
public sealed class ComputeManagerComputedTimeSeries
{
    private readonly TimeSeriesBase timeSeries;
    private readonly ReadOnlyCollection<FiniteIntervalTime> intervalsTime;

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Argument verification is done by the ValidationHelper class.")]
    public ComputeManagerComputedTimeSeries(TimeSeriesBase timeSeries, IReadOnlyList<FiniteIntervalTime> intervalsTime)
    {
        ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

        this.timeSeries = timeSeries;
        // Kept as a ReadOnlyCollection, so callers of IntervalsTime cannot add or remove
        // intervals.
        this.intervalsTime = intervalsTime.ToReadOnlyCollection();
    }

    /// <summary>
    /// The computed timeseries.
    /// </summary>
    public TimeSeriesBase TimeSeries
    {
        get
        {
            return this.timeSeries;
        }
    }

    /// <summary>
    /// The list of computed time intervals.
    /// </summary>
    public ReadOnlyCollection<FiniteIntervalTime> IntervalsTime
    {
        get
        {
            return this.intervalsTime;
        }
    }
}
