namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// The context of the computation of an instant compute method.
    /// </summary>
    public interface IInstantComputeContext : IComputeContext
    {
    }
}
