using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Tests.Data
{
    /// <summary>
    /// An inner object of <see cref="DataTestThing"/>, stored in its own object row.
    /// </summary>
    public class DataTestPart
    {
        [ConfigurationPersistable]
        public string Label { get; set; }
    }
}
