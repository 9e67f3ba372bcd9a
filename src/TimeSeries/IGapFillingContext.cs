namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// The context of a gap filling operation.
    /// </summary>
    public interface IGapFillingContext
    {
    }
}
