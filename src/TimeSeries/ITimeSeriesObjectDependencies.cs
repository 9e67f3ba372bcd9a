using System.Collections.Generic;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Defines a collection of inputs that are required to compute an output time series.
    /// </summary>
    public interface ITimeSeriesObjectDependencies
    {
        /// <summary>
        /// Registers the provided collection of inputs that are mandatory to be used in to compute the time series & order is not important.
        /// </summary>
        /// <param name="inputs">Inputs that are required to compute the time series.</param>
        void RegisterInputs(IEnumerable<TimeSeriesBase> inputs);
    }
}
