namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Marks the compute methods that compute one data sample per period of a calendar.
    /// </summary>
    public interface IPeriodicComputeMethod
    {
    }
}
