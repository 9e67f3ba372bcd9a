namespace FendaVia.Em2s
{
    /// <summary>
    /// A value of a time-stamped property.
    /// </summary>
    public interface ITimeStampedValue
    {
        /// <summary>
        /// Gets the value.
        /// </summary>
        object Value { get; }
    }
}
