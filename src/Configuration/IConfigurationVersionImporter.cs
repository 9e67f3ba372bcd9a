/*
 * Reads entities into a configuration version through the importation context.
 */
namespace FendaVia.Em2s.Configuration
{
  public interface IConfigurationVersionImporter
  {
    void Import(IConfigurationVersionImportationContext context);
  }
}
