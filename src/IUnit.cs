namespace FendaVia.Em2s
{
    /// <summary>
    /// This contract describes a measurement unit, like meter, second, degrees...
    /// Scale and offset allows conversion between units.
    /// </summary>
    public interface IUnit
    {
        /// <summary>
        /// The dimension of the unit, like length, time, angle...
        /// </summary>
        IDimension Dimension { get; }

        /// <summary>
        /// Multiplication factor for converting value from this unit to the reference unit of the dimension.
        /// </summary>
        double Scale { get; }

        /// <summary>
        /// Value to add to value to convert to the reference unit of the dimension.
        /// </summary>
        double Offset { get; }

        /// <summary>
        /// Scale and Offset both map into the dimension's reference unit. Example with zero
        /// offsets: 1500 at Scale 0.001 is 1.5 in the reference unit, so 1.5 in a destination of
        /// Scale 1.
        /// </summary>
        double ConvertTo(double value, IUnit destination);
    }
}
