using System.Collections.Generic;
using FendaVia.Em2s.TimeSeries.DataContainers;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Provides data for the
    /// <see cref="IScalarTimeSeriesDataSamplesSaved" />
    /// event.
    /// </summary>
    internal class ScalarTimeSeriesDataSamplesSaved : IScalarTimeSeriesDataSamplesSaved
    {
        /// <summary>Gets the saved data samples.</summary>
        public IReadOnlyCollection<SavedScalarTimeSeriesDataSamplesInfo> SavedDataSamples { get; set; }

        /// <summary>
        /// Gets the time series data container where data samples were saved to.
        /// </summary>
        public TimeSeriesDataContainerInfo TimeSeriesDataContainerInfo { get; set; }
    }
}
