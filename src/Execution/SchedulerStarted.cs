using Lordetro.Em2s.Bus;

namespace FendaVia.Em2s.Execution;

/// <summary>
/// Represents the scheduler started event.
/// </summary>
public class SchedulerStarted : ISchedulerStarted
{
    /// <summary>
    /// Initializes a new instance of the SchedulerStarted class.
    /// </summary>
    public SchedulerStarted()
    {
    }
}
