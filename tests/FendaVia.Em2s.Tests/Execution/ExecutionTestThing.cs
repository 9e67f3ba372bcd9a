using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Tests.Execution
{
    /// <summary>
    /// An entity with a configuration property and an execution-state property.
    /// </summary>
    public class ExecutionTestThing : EntityBase
    {
        [ConfigurationPersistable]
        public string Text { get; set; }

        [ExecutionPersistable]
        public decimal Counter { get; set; }
    }
}
