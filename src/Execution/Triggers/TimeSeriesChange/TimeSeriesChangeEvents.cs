namespace FendaVia.Em2s.Execution.Triggers.TimeSeriesChange
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

#pragma warning disable SA1649 // File name should match first type name
    /// <summary>
    /// Warns of changes in multiple time series (by ID).
    /// </summary>
    public readonly struct TimeSeriesChangeEvents
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSeriesChangeEvents"/> class.
        /// </summary>
        /// <param name="timeSeriesIds">List of modified time series ids.</param>
        public TimeSeriesChangeEvents(IReadOnlyList<Guid> timeSeriesIds)
        {
            // The list is stored as given with no copy and no null check. A default struct
            // instance has TimeSeriesIds set to null, and ToString then prints "[]".
            this.TimeSeriesIds = timeSeriesIds;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSeriesChangeEvents"/> class.
        /// </summary>
        /// <param name="timeSeriesIds">List of modified time series ids.</param>
        public TimeSeriesChangeEvents(IEnumerable<Guid> timeSeriesIds)
            : this(timeSeriesIds.ToArray())
        {
        }

        /// <summary>
        /// List of time series ids with changes.
        /// </summary>
        public IReadOnlyList<Guid> TimeSeriesIds { get; init; }

        /// <inheritdoc/>
        [ExcludeFromCodeCoverage]
        public override string ToString()
            => "[" + string.Join(", ", this.TimeSeriesIds) + "]";
    }
}
