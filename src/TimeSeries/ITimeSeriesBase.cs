using FendaVia.Em2s;
using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Represents the base interface for all time series.
    /// </summary>
    public interface ITimeSeriesBase : IEntityBase, IIdentifiable<Guid>, IVersionableObject, ITimeSeries
    {
        /// <summary>
        /// Gets the source configuration.
        /// <para>This property is <c>null</c> for plain time series (i.e. time series not configured with additional properties).</para>
        /// </summary>
        ITimeSeriesSource Source { get; }

        /// <summary>
        /// Gets the quantity.
        /// <para>This property is <c>null</c> for plain time series (i.e. time series not configured with additional properties).</para>
        /// </summary>
        Quantity Quantity { get; }
    }
}
