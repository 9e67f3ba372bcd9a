using System;
using System.Diagnostics;

namespace FendaVia.Em2s.Traces
{
    /// <summary>
    /// Publishes the <see cref="ActivitySource"/> from which the computation of time series is traced:
    /// one activity per computation session, and under it one per computed series with its compute,
    /// enqueue and wait steps. An <see cref="ActivityListener"/> (or an OpenTelemetry tracer) that
    /// listens to <see cref="ActivitySourceName"/> receives them; with no listener no activity is
    /// created.
    /// </summary>
    internal sealed class TimeSeriesActivitySourcePublisher : IDisposable
    {
        /// <summary>
        /// The name of the published activity source.
        /// </summary>
        public const string ActivitySourceName = "Em2s.TimeSeries";

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSeriesActivitySourcePublisher"/> class.
        /// </summary>
        public TimeSeriesActivitySourcePublisher()
        {
            TimeSeriesActivitySource = new ActivitySource(ActivitySourceName);
        }

        /// <summary>
        /// Gets the activity source of the time-series computations.
        /// </summary>
        public ActivitySource TimeSeriesActivitySource { get; }

        /// <summary>
        /// Disposes the activity source, which stops its listeners from receiving further activities.
        /// </summary>
        public void Dispose()
        {
            TimeSeriesActivitySource.Dispose();
        }
    }
}
