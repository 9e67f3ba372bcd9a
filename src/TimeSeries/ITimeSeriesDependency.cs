using FendaVia.Em2s;
using System;
using System.Collections.Generic;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents an entity that registers the dependencies between time series.
    /// </summary>
    public interface ITimeSeriesDependency : IEntityBase, IIdentifiable<Guid>, IVersionableObject
    {
        /// <summary>
        /// Registers which time series this entity links, resolved against the supplied entities.
        /// </summary>
        void InitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesDependencies dependencies);
    }
}
