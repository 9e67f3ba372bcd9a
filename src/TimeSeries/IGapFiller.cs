using System.Collections.Generic;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents a gap filling object.
    /// </summary>
    internal interface IGapFiller : ITimeSeriesObject
    {
        /// <summary>
        /// Registers the inputs required by the gap filling object.
        /// </summary>
        /// <param name="entities">Available entities.</param>
        /// <param name="dependencies">Dependencies to register the inputs to.</param>
        void InitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies);
    }
}
