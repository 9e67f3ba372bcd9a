using NetTopologySuite.Geometries;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s
{
    public interface IEdgeEntity : IEntityBase
    {
        /// <summary>
        /// Previous and next entities are get-only collections, so links change by mutating them.
        /// </summary>
        Collection<EntityBase> PreviousEntities { get; }

        Collection<EntityBase> NextEntities { get; }

        /// <summary>
        /// Get or sets the <see cref="LineString"/> instance which contains the geographical coordinates and attributes.
        /// </summary>
        LineString LineString { get; set; }

        /// <summary>
        /// Display settings used when drawing the line string.
        /// </summary>
        LineStringVisualOptions LineStringVisualOptions { get; set; }
    }
}
