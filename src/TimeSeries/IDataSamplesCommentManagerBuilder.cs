using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Registers the services of the data samples comment manager.
    /// </summary>
    public interface IDataSamplesCommentManagerBuilder : IEntityStoreServiceRegistration
    {
    }
}
