using System.Collections.Generic;
using System.Collections.ObjectModel;
using FendaVia.Em2s.TimeSeries.DataContainers;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Provides data for the
    /// <see cref="IScalarTimeSeriesDataSampleDeleted" />
    /// event.
    /// </summary>
    public class ScalarTimeSeriesDataSampleDeleted : IScalarTimeSeriesDataSampleDeleted
    {
        /// <summary>
        /// <para>Initializes a new instance of the
        /// <see cref="ScalarTimeSeriesDataSampleDeleted" />
        /// class using the provided data.</para>
        /// </summary>
        /// <param name="deletedDataSamples">Identifies the deleted ScalarTimeSeries data samples.</param>
        /// <param name="timeSeriesDataContainerInfo">
        /// Identifies the
        /// <see cref="FendaVia.Em2s.TimeSeries.DataContainers.TimeSeriesDataContainer" />
        /// object where
        /// <paramref name="deletedDataSamples" />
        /// were deleted from.
        /// </param>
        public ScalarTimeSeriesDataSampleDeleted(
            IList<DeletedDataSamplesInfo> deletedDataSamples,
            TimeSeriesDataContainerInfo timeSeriesDataContainerInfo)
        {
            // The read-only wrapper is a view over the caller's list, so later changes to that
            // list show through DeletedDataSamples. A null list makes the wrapper constructor
            // throw ArgumentNullException.
            this.DeletedDataSamples = new ReadOnlyCollection<DeletedDataSamplesInfo>(deletedDataSamples);
            // Stored as given, with no null check.
            this.TimeSeriesDataContainerInfo = timeSeriesDataContainerInfo;
        }

        /// <summary>
        /// Gets a read-only collection of deleted data samples.
        /// </summary>
        public IReadOnlyCollection<DeletedDataSamplesInfo> DeletedDataSamples { get; }

        /// <summary>
        /// Gets the time series data container where data samples were deleted from.
        /// </summary>
        public TimeSeriesDataContainerInfo TimeSeriesDataContainerInfo { get; }
    }
}
