/*
 * Writes a configuration version out, using the exportation context it is given.
 */
namespace FendaVia.Em2s.Configuration
{
    public interface IConfigurationVersionExporter
    {
        void Export(IConfigurationVersionExportationContext context);
    }
}
