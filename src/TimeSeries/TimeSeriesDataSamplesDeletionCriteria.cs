using System.Collections.Generic;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Selects the data samples to delete from several time series.
    /// </summary>
    public sealed class TimeSeriesDataSamplesDeletionCriteria
    {
        /// <summary>
        /// Gets the data samples to delete from each time series.
        /// </summary>
        public List<TimeSeriesDataSamplesDeletion> TimeSeries { get; } = new List<TimeSeriesDataSamplesDeletion>();
    }
}
