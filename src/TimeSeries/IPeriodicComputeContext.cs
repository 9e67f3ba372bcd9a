namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// The context of the computation of a periodic compute method.
    /// </summary>
    public interface IPeriodicComputeContext : IComputeContext
    {
    }
}
