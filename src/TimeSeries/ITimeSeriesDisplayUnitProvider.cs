namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Display unit provider interface.
    /// </summary>
    public interface ITimeSeriesDisplayUnitProvider
    {
        /// <summary>
        /// Gets the display unit.
        /// </summary>
        /// <param name="quantity">Source <see cref="Quantity"/>.</param>
        /// <param name="configured">Non-<c>null</c> instance to be updated, or null to create a new instance.</param>
        /// <returns>Display unit configuration.</returns>
        QuantityDisplayConfiguration GetDisplayUnit(Quantity quantity, QuantityDisplayConfiguration configured);
    }
}
