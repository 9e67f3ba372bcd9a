using System.Collections.Generic;
using FendaVia.Em2s.TimeSeries.DataContainers;
using Lordetro.Em2s.Bus;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents a raw logical operated event to all scalar timeseries.
    /// </summary>
    public interface IScalarTimeSeriesDataSamplesSaved : IInternalEvent
    {
        /// <summary>
        /// Gets the saved data sample collection.
        /// </summary>
        IReadOnlyCollection<SavedScalarTimeSeriesDataSamplesInfo> SavedDataSamples { get; }

        /// <summary>
        /// Gets the UID of scalar time series data sample set where the modificaiton took place
        /// </summary>
        TimeSeriesDataContainerInfo TimeSeriesDataContainerInfo { get; }
    }
}
