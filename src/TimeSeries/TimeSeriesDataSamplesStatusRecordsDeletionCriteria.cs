using System.Collections.Generic;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Selects the status records of data samples to delete from several time series.
    /// </summary>
    public sealed class TimeSeriesDataSamplesStatusRecordsDeletionCriteria
    {
        /// <summary>
        /// Gets the status records to delete from each time series.
        /// </summary>
        public List<TimeSeriesDataSamplesStatusRecordsDeletion> TimeSeries { get; } = new List<TimeSeriesDataSamplesStatusRecordsDeletion>();
    }
}
