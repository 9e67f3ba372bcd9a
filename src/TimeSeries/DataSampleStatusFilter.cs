using System.Collections.Generic;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// The statuses that a time series query keeps or drops.
    /// </summary>
    public sealed class DataSampleStatusFilter
    {
        /// <summary>
        /// Gets the statuses to keep; when empty, every status is kept.
        /// </summary>
        public List<DataSampleStatus> Includes { get; } = new List<DataSampleStatus>();

        /// <summary>
        /// Gets the statuses to drop.
        /// </summary>
        public List<DataSampleStatus> Excludes { get; } = new List<DataSampleStatus>();
    }
}
