using FendaVia.Em2s.TimeSeries;
using System;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Context for the closing hook: the application and entity store, plus service lookup.
    /// </summary>
    public interface IExecutionApplicationModuleClosingContext : IServiceProvider
    {
        IExecutionApplication Application { get; }
        IEntityStore EntityStore { get; }
    }
}
