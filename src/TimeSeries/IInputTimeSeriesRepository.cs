using System.Collections.Generic;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Repository of <see cref="IInputTimeSeries"/>.
    /// </summary>
    internal interface IInputTimeSeriesRepository
    {
        /// <summary>
        /// Gets the data samples according to the provided period.
        /// </summary>
        /// <param name="query">Interval query.</param>
        /// <returns>Data samples according to the provided period.</returns>
        IReadOnlyList<DataSample> GetDataSamples(IntervalInputTimeSeriesQuery query);
    }
}
