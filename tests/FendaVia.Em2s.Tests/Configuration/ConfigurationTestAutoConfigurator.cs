using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.Tests.Configuration
{
    /// <summary>
    /// Gives the test entities that have no text the text "auto".
    /// </summary>
    public class ConfigurationTestAutoConfigurator : IConfigurationVersionAutoConfigurator
    {
        public void Configure(IAutoConfigurationVersionContext context)
        {
            foreach (var thing in context.Entities.OfType<ConfigurationTestThing>().Where(thing => thing.Text == null))
            {
                thing.Text = "auto";
                context.UpdateEntity(thing);
            }
        }
    }
}
