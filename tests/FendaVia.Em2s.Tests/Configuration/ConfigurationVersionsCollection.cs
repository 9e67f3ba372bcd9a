using Xunit;

namespace FendaVia.Em2s.Tests.Configuration
{
    /// <summary>
    /// The tests that open configuration versions: one version is open at a time in the database, so they run alone.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class ConfigurationVersionsCollection
    {
        public const string Name = "Configuration versions";
    }
}
