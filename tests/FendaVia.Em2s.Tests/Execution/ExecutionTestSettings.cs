namespace FendaVia.Em2s.Tests.Execution
{
    /// <summary>
    /// An entity registered as a singleton.
    /// </summary>
    public class ExecutionTestSettings : EntityBase
    {
    }
}
