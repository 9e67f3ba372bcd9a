using FendaVia.Em2s.TimeSeries.DataSamples;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents data samples (<see cref="DoubleDataSampleInfo"/>) by scalar time series id.
    /// </summary>
    public class SavedScalarTimeSeriesDataSamplesInfo
    {
        /// <summary>
        /// Creates a new instance of <see cref="SavedScalarTimeSeriesDataSamplesInfo"/>.
        /// </summary>
        /// <param name="timeSeriesId">The time series id.</param>
        /// <param name="dataSamples">The data samples.</param>
        public SavedScalarTimeSeriesDataSamplesInfo(Guid timeSeriesId, IList<DoubleDataSampleInfo> dataSamples)
        {
            TimeSeriesId = timeSeriesId;
            // Wraps the given list without copying, so changes to that list remain visible through
            // DataSamples.
            DataSamples = new ReadOnlyCollection<DoubleDataSampleInfo>(dataSamples);
        }

        /// <summary>
        /// An empty constructor for serialization.
        /// </summary>
        private SavedScalarTimeSeriesDataSamplesInfo()
        {
        }

        /// <summary>
        /// Gets or sets the time series id.
        /// </summary>
        public Guid TimeSeriesId { get; set; }

        /// <summary>
        /// Gets the data samples.
        /// </summary>
        public IReadOnlyCollection<DoubleDataSampleInfo> DataSamples { get; set; }
    }
}
