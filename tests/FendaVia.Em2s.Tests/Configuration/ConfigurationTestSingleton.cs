using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Tests.Configuration
{
    /// <summary>
    /// A singleton entity of the configuration tests.
    /// </summary>
    public class ConfigurationTestSingleton : EntityBase
    {
        [ConfigurationPersistable]
        public string Text { get; set; }
    }
}
