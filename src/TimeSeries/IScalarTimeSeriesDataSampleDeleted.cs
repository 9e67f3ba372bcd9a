using System.Collections.Generic;
using FendaVia.Em2s.TimeSeries.DataContainers;
using Lordetro.Em2s.Bus;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents a raw logical operated event to all scalar timeseries.
    /// </summary>
    public interface IScalarTimeSeriesDataSampleDeleted : IInternalEvent
    {
        /// <summary>
        /// Gets the deleted data sample collection.
        /// </summary>
        IReadOnlyCollection<DeletedDataSamplesInfo> DeletedDataSamples { get; }

        /// <summary>
        /// Gets the data container information containing the deleted data samples information.
        /// </summary>
        TimeSeriesDataContainerInfo TimeSeriesDataContainerInfo { get; }
    }
}
